/*
 * Exposes the environment list and the current selection from the shared Data to the wizard page.
 * It forwards Data's change events as property notifications, and the selection is stored in Data
 * itself.
 */
using JalviBex.Tools.OneClient.ConnectionChecker.Model;
using System.Collections.Generic;
using System.Linq;

namespace JalviBex.Tools.OneClient.ConnectionChecker.ViewModel
{
    class EnvironmentsViewModel : NotifyPropertyChangedBase, IWizardPage
    {
        private readonly Data _data;

        public EnvironmentsViewModel(Data data)
        {
            _data = data;
            // Environments is computed on each read, so this event only tells bindings to read it
            // again.
            _data.EnvironmentsChanged += (sender, eventArgs) => RaisePropertyChanged(nameof(Environments));
            _data.SelectedEnvironmentChanged += (sender, eventArgs) => RaisePropertyChanged(nameof(SelectedEnvironment));
        }

        /// <summary>
        /// The list is sorted by name and re-enumerated on every access.
        /// </summary>
        public IEnumerable<Environment> Environments => _data.Environments.OrderBy(e => e.Name);

        public Environment SelectedEnvironment { get => _data.SelectedEnvironment; set => _data.SelectedEnvironment = value; }

        #region IWizardPage Members

        public bool CanGoNext => SelectedEnvironment != null;

        /// <summary>
        /// The page can be skipped only when exactly one environment exists; with zero, CanGoNext
        /// is false.
        /// </summary>
        public bool CanSkip => Environments.Count() == 1;

        /// <summary>
        /// The page adds no extra commands.
        /// </summary>
        public IEnumerable<NamedCommand> Commands => null;

        #endregion
    }
}

/*
 * Serves as the wizard page for picking user types, keeping the Users flags and data.SelectedUsers
 * in step in both directions.
 */
using System.Collections.Generic;
using System.Linq;

namespace JalviBex.Tools.OneClient.ConnectionChecker.ViewModel
{
    internal class UsersViewModel : NotifyPropertyChangedBase, IWizardPage
    {
        public SelectableViewModel<Model.UserType>[] Users { get; } =
            UserTypeExtensions.AllUsers.Select(user => new SelectableViewModel<Model.UserType>(user)).ToArray();

        public UsersViewModel(Model.Data data)
        {
            // When the model's selection changes, the flags are reset to match it.
            data.SelectedUsersChanged += (sender, eventArgs) => SelectableViewModel<Model.UserType>
                .Select(Users, data.SelectedUsers);
            // Any single flag change replaces data.SelectedUsers with every currently selected
            // value.
            foreach (var user in Users)
                user.IsSelectedChanged += (sender, eventArgs) => data.SelectedUsers =
                    Users.Where(u => u.IsSelected).Select(u => u.Value);
        }

        public bool CanGoNext => true;
        /// <summary>
        /// Skipping is offered only when exactly one user type exists.
        /// </summary>
        public bool CanSkip => Users.Length == 1;

        public IEnumerable<NamedCommand> Commands { get; }
    }
}

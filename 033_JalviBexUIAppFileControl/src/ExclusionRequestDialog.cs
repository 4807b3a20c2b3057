/*
 * Asks the user for one exclusion item through a modal RequestExclusionDialogView owned by the
 * given window. The view model's Added and Cancelled events close the window with a true or false
 * result. RequestString then returns true only when that result is true and the entered
 * ExclusionItem is not blank.
 */
using JalviBex.UI.AppFileControl.View;
using JalviBex.UI.AppFileControl.ViewModel;
using System.Windows;

namespace JalviBex.UI.AppFileControl
{
    internal class ExclusionRequestDialog : IUserInputStringRequester
    {
        private readonly Window _parentWindow;

        public ExclusionRequestDialog(Window parentWindow)
        {
            _parentWindow = parentWindow;
        }

        public bool RequestString(out string inputString)
        {
            // Set to empty first, so every false return leaves the out value empty rather than
            // holding stale input.
            inputString = string.Empty;
            var exclusionRequestDialogView = new RequestExclusionDialogView 
            {
                Owner = _parentWindow,
                ShowInTaskbar = false,
                ResizeMode = ResizeMode.NoResize
            };

            var rootExclusionRequestDialogView = new RequestExclusionDialogViewModel(new DirectoryEntriesProvider(""));
            rootExclusionRequestDialogView.Added += () => {
                SetDialogResult(exclusionRequestDialogView, true);
            };

            rootExclusionRequestDialogView.Cancelled += () => {
                SetDialogResult(exclusionRequestDialogView, false);
            };

            exclusionRequestDialogView.DataContext = rootExclusionRequestDialogView;
            // Blocks until one of the handlers above closes the window or the user closes it
            // directly; in that case the result is false or null and false is returned.
            bool? dialogResult = exclusionRequestDialogView.ShowDialog();

            if ((dialogResult != null && (bool)dialogResult) && string.IsNullOrWhiteSpace(rootExclusionRequestDialogView.ExclusionItem) == false)
            {
                inputString = rootExclusionRequestDialogView.ExclusionItem;
                return true;
            }
            else
            {
                return false;
            }
        }

        private void SetDialogResult(RequestExclusionDialogView requestExclusionDialogView, bool result)
        {
            // Setting DialogResult on a modal WPF window makes ShowDialog return that value.
            requestExclusionDialogView.DialogResult = result;
            requestExclusionDialogView.Close();
        }
    }
}

/*
 * Shows a modal dialog for submitting one quarantine item, identified by its id. One
 * ItemSubmissionInfo object is built per call, and the same instance goes to the info page, the
 * result page and the dialog view model. Values set through one of them are therefore visible to
 * the others. The view model's Cancelled event closes the window with a false result, and
 * SubmitItem returns nothing to its caller.
 */
using System.Windows;
using JalviBex.UI.AppFileControl.View;
using JalviBex.UI.AppFileControl.ViewModel;

namespace JalviBex.UI.AppFileControl
{
    internal class ItemSubmissionDialog : IQuarantineItemSubmitter
    {
        private readonly IQuarantineItemManager _quarantineItemManager;
        private readonly IResourceLoader _resourceLoader;
        private readonly Window _parentWindow;

        public ItemSubmissionDialog(IQuarantineItemManager quarantineItemManager, IResourceLoader resourceLoader, Window parentWindow)
        {
            _quarantineItemManager = quarantineItemManager;
            _resourceLoader = resourceLoader;
            _parentWindow = parentWindow;
        }

        public void SubmitItem(int itemId)
        {
            var dialogView = new ItemSubmissionDialogView
            {
                Owner = _parentWindow,
                ShowInTaskbar = false,
                ResizeMode = ResizeMode.NoResize
            };

            // A new object for each call, so email, comments and results from an earlier
            // submission do not carry over.
            var itemSubmission = new ItemSubmissionInfo(itemId);
            var itemSubmissionInfoPage = new ItemSubmissionInfoPageViewModel(itemSubmission, _resourceLoader);
            var itemSubmissionResultPage = new ItemSubmissionResultPageViewModel(_resourceLoader, itemSubmission);
            var itemSubmissionDialog = new ItemSubmissionDialogViewModel(
                _quarantineItemManager, 
                itemSubmissionInfoPage,
                itemSubmissionResultPage,
                _resourceLoader,
                itemSubmission
            );            

            dialogView.DataContext = itemSubmissionDialog;
            itemSubmissionDialog.Cancelled += () => SetDialogResult(dialogView, false);
            // Blocks until the window closes, either through the Cancelled handler or by other
            // means.
            dialogView.ShowDialog();
        }

        private void SetDialogResult(ItemSubmissionDialogView dialogView, bool result)
        {
            dialogView.DialogResult = result;
            dialogView.Close();
        }
    }
}

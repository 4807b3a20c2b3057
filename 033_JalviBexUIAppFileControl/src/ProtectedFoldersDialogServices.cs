/*
 * Builds the protected-folder dialogs from localized strings and hands them to
 * IConfirmationRequester. The restore-defaults warning is cancellable and its answer is returned.
 * The unsafe-folder notice cannot be cancelled and lists the rejected folder.
 */
namespace JalviBex.UI.AppFileControl
{
    internal class ProtectedFoldersDialogServices
    {
        public ProtectedFoldersDialogServices(IConfirmationRequester confirmationRequester, IResourceLoader resourceLoader)
        {
            _confirmationRequester = confirmationRequester;
            _resourceLoader = resourceLoader;
        }

        public bool ConfirmRestoreDefaults()
        {
            return _confirmationRequester.RequestConfirmation(
                           allowCancellation: true,
                           severity: ConfirmationSeverity.Warning,
                           headerText: _resourceLoader.LoadString("AppFileControl.ProtectedTab.DialogTitle.RestoreDefaults"),
                           bodyText: _resourceLoader.LoadString("AppFileControl.ProtectedTab.DialogText.RestoreDefaults"),
                           itemsText: "",
                           footerText: "",
                           usePassword: false);
        }

        /// <summary>
        /// The requester's result is discarded; the folder path is shown in the items area of the
        /// dialog.
        /// </summary>
        public void ReportUnsafeFolder(string unsafeFolder)
        {
            _confirmationRequester.RequestConfirmation(
                allowCancellation: false,
                severity: ConfirmationSeverity.Warning,
                headerText: _resourceLoader.LoadString("AppFileControl.ProtectedTab.DialogTitle.UnallowedPath"),
                bodyText: _resourceLoader.LoadString("AppFileControl.ProtectedTab.DialogText.UnallowedPath"),
                itemsText: unsafeFolder,
                footerText: "",
                usePassword: false);
        }

        private readonly IConfirmationRequester _confirmationRequester;
        private readonly IResourceLoader _resourceLoader;
    }
}

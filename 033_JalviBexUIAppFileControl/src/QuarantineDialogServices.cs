/*
 * Wraps the quarantine-tab dialogs: delete and restore confirmations, an overwrite check, and
 * error and reboot notices. Each method picks localized header, body and footer strings by item
 * count and then passes them to IConfirmationRequester. For a single item, the choice also depends
 * on whether the item has a file name. Only the restore confirmation asks for a password.
 * ConfirmOverwrite returns a filtered item list rather than a yes/no answer, so callers restore
 * just the items it lets through.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using JalviBex.Api;

namespace JalviBex.UI.AppFileControl
{
    internal class QuarantineDialogServices
    {
        public QuarantineDialogServices(IConfirmationRequester confirmationRequester, IResourceLoader resourceLoader, IConfirmationPassword confirmationPassword, IFileSystemServices fileSystemServices)
        {
            _confirmationRequester = confirmationRequester;
            _resourceLoader = resourceLoader;
            _confirmationPassword = confirmationPassword;
            _fileSystemServices = fileSystemServices;
        }

        /// <summary>
        /// An empty list returns false without showing anything. One item shows its own name, and
        /// several items show a count-based text.
        /// </summary>
        public bool ConfirmDelete(IReadOnlyList<QuarantineItem> items)
        {
            if (items.Count == 0)
                return false;

            return _confirmationRequester.RequestConfirmation(
                           allowCancellation: true,
                           severity: ConfirmationSeverity.Information,
                           headerText: items.Count == 1 ? _resourceLoader.LoadString("AppFileControl.QuarantinedTab.DialogTitle.DeleteItem") : _resourceLoader.LoadString("AppFileControl.QuarantinedTab.DialogTitle.DeleteMultipleItems"),
                           bodyText: items.Count == 1 ? _resourceLoader.LoadString("AppFileControl.QuarantinedTab.DialogText.DeleteItem") : _resourceLoader.LoadString("AppFileControl.QuarantinedTab.DialogText.DeleteMultipleItems"),
                           itemsText: GetItemsDisplayName(items),
                           footerText: "",
                           usePassword: false);
        }

        /// <summary>
        /// Shown without cancelling. An empty list shows nothing.
        /// </summary>
        public void ReportRebootPending(IReadOnlyList<QuarantineItem> items)
        {
            if (items.Count == 0)
                return;

            var operationTitle = GetRestoreOperationTitle(items);
            // Chooses the single- or multiple-item body text; the variable holds that text, while
            // the dialog itself uses Error severity.
            var severity = items.Count == 1 ? _resourceLoader.LoadString("AppFileControl.QuarantinedTab.DialogText.RestorePendingOnReboot.SingleItem") : _resourceLoader.LoadString("AppFileControl.QuarantinedTab.DialogText.RestorePendingOnReboot.MultipleItems");
            _confirmationRequester.RequestConfirmation(
                allowCancellation: false,
                severity: ConfirmationSeverity.Error,
                headerText: operationTitle,
                bodyText: severity,
                itemsText: "",
                footerText: "",
                usePassword: false);
        }

        /// <summary>
        /// Returns false for an empty list. With one item the texts depend on IsSystemInfection: an
        /// item without a file name gets the app texts and shows its malware name. Several items
        /// use the multiple-item texts. usePassword makes the requester ask for the release
        /// password.
        /// </summary>
        public bool ConfirmRestore(IReadOnlyList<QuarantineItem> items)
        {
            if (items.Count == 0)
                return false;

            var operationTitle = GetRestoreOperationTitle(items);
            var headerText = items.Count == 1 ?
                (IsSystemInfection(items[0]) ? _resourceLoader.LoadString("AppFileControl.QuarantinedTab.DialogText.RestoreAppUpper") : _resourceLoader.LoadString("AppFileControl.QuarantinedTab.DialogText.RestoreFileUpper")) :
                _resourceLoader.LoadString("AppFileControl.QuarantinedTab.DialogText.RestoreMultipleItemsUpper");

            var footerText = items.Count == 1 ?
                (IsSystemInfection(items[0]) ? _resourceLoader.LoadString("AppFileControl.QuarantinedTab.DialogText.RestoreAppLower") : _resourceLoader.LoadString("AppFileControl.QuarantinedTab.DialogText.RestoreFileLower")) :
                _resourceLoader.LoadString("AppFileControl.QuarantinedTab.DialogText.RestoreMultipleItemsLower");

            return _confirmationRequester.RequestConfirmation(
                           allowCancellation: true,
                           severity: ConfirmationSeverity.Warning,
                           headerText: operationTitle,
                           bodyText: headerText,
                           itemsText: GetItemsDisplayName(items),
                           footerText: footerText,
                           usePassword: true);
        }

        /// <summary>
        /// Items whose FilePath already exists are the overwrite candidates. Confirming returns the
        /// input unchanged. Declining, or having no candidates, returns items.Except(candidates),
        /// which also drops duplicates by default equality. Example: with three items, one existing
        /// file and a declined dialog, the other two are returned.
        /// </summary>
        public IReadOnlyList<QuarantineItem> ConfirmOverwrite(IReadOnlyList<QuarantineItem> items)
        {
            var result = false;
            var overwriteCandidateItems = items.Where(i => _fileSystemServices.FileExists(i.FilePath)).ToList();
            if (overwriteCandidateItems.Any())
            {
                var overwriteQuestionTitle = overwriteCandidateItems.Count == 1 ? _resourceLoader.LoadString("AppFileControl.QuarantinedTab.DialogTitle.RestoreOverwriteFile") : _resourceLoader.LoadString("AppFileControl.QuarantinedTab.DialogTitle.RestoreOverwriteMultipleFiles");

                // For several files, the candidate count is passed as the format argument of the
                // localized text.
                var overwriteQuestionBody = overwriteCandidateItems.Count == 1 ? _resourceLoader.LoadString("AppFileControl.QuarantinedTab.DialogText.RestoreOverwriteFileLower") : string.Format(_resourceLoader.LoadString("AppFileControl.QuarantinedTab.DialogText.RestoreOverwriteMultipleFilesLower"), overwriteCandidateItems.Count);

                result = _confirmationRequester.RequestConfirmation(
                               allowCancellation: true,
                               severity: ConfirmationSeverity.Warning,
                               headerText: overwriteQuestionTitle,
                               bodyText: "",
                               itemsText: "",
                               footerText: overwriteQuestionBody,
                               usePassword: false);
            }

            if (!result)
            {
                var notOverwritenCandidateItems = items.Except(overwriteCandidateItems).ToList();

                return notOverwritenCandidateItems;
            }

            return items;
        }

        /// <summary>
        /// Both error reports cannot be cancelled and ignore the requester's result.
        /// </summary>
        public void ReportDeleteError()
        {
            var headerText = _resourceLoader.LoadString("AppFileControl.QuarantinedTab.DialogTitle.DeleteFailed");
            var bodyText = _resourceLoader.LoadString("AppFileControl.QuarantinedTab.DialogText.DeleteFailed");

            _confirmationRequester.RequestConfirmation(
                allowCancellation: false,
                severity: ConfirmationSeverity.Error,
                headerText: headerText,
                bodyText: bodyText,
                itemsText: "",
                footerText: "",
                usePassword: false);
        }

        public void ReportRestoreError()
        {
            var headerText = _resourceLoader.LoadString("AppFileControl.QuarantinedTab.DialogTitle.RestoreFailed");
            var bodyText = _resourceLoader.LoadString("AppFileControl.QuarantinedTab.DialogText.RestoreFailed");

            _confirmationRequester.RequestConfirmation(
                allowCancellation: false,
                severity: ConfirmationSeverity.Error,
                headerText: headerText,
                bodyText: bodyText,
                itemsText: "",
                footerText: "",
                usePassword: false);
        }

        /// <summary>
        /// An item without a file name is handled as an application entry; this choice drives
        /// titles, texts and the displayed name.
        /// </summary>
        private static bool IsSystemInfection(QuarantineItem item)
        {
            return string.IsNullOrEmpty(item.FileName);
        }

        private string GetRestoreOperationTitle(IReadOnlyList<QuarantineItem> items)
        {
            // Call-site must guarantee Count != 0

            if (items.Count != 1)
                return _resourceLoader.LoadString("AppFileControl.QuarantinedTab.DialogTitle.RestoreMultipleItems");

            // Zero items would still return the multiple-items title, since only Count == 1
            // reaches the indexing below.
            if (IsSystemInfection(items[0]))
                return _resourceLoader.LoadString("AppFileControl.QuarantinedTab.DialogTitle.RestoreApp");

            return _resourceLoader.LoadString("AppFileControl.QuarantinedTab.DialogTitle.RestoreFile");
        }

        /// <summary>
        /// Several items, or zero, give a formatted count. One application item gives its malware
        /// name. One file item gives only the file-name part of FileName, for example C:\Temp\a.exe
        /// becomes a.exe.
        /// </summary>
        private string GetItemsDisplayName(IReadOnlyList<QuarantineItem> items)
        {
            if (items.Count != 1)
                return string.Format(_resourceLoader.LoadString("AppFileControl.QuarantinedTab.DialogText.MultipleItems"), items.Count);

            if (IsSystemInfection(items[0]))
                return items[0].MalwareName;

            return Path.GetFileName(items[0].FileName);
        }

        private readonly IConfirmationRequester _confirmationRequester;
        private readonly IResourceLoader _resourceLoader;
        private IConfirmationPassword _confirmationPassword;
        private readonly IFileSystemServices _fileSystemServices;
    }
}

/*
 * Turns an update status into display text and a longer hint. Text is the localized label for the
 * status value, followed by the display code in parentheses when a code exists and the status is
 * not downloadable. The hint appends a second line chosen from the code: a manual-download hint
 * for an absolute URI, or a hint for one of four numeric codes. GetCode hides blank codes and the
 * numeric codes 0 and 3010.
 */
using System;
using JalviBex.SwupUI.Helpers;
using JalviBex.SwupUI.Model;

namespace JalviBex.SwupUI
{
    internal static class UpdateStatusFormatter
    {
        public static string GetText(UpdateStatus updateStatus)
        {
            // An undefined status value gives empty text with no code suffix.
            if (!Enum.IsDefined(typeof(UpdateStatusValue), updateStatus.DisplayValue))
            {
                return string.Empty;
            }

            var valueString = ValueToString(updateStatus);

            // Unknown and unmapped values produce an empty label, and this check keeps a code from
            // being shown without a label.
            if (string.IsNullOrEmpty(valueString))
            {
                return valueString;
            }

            // Example: FileDownloadFailed with DisplayCode "12029" and not downloadable gives the
            // failed label followed by " (12029)".
            return valueString + GetErrorCodePart(updateStatus);
        }

        public static string GetHint(UpdateStatus updateStatus)
        {
            var text = GetText(updateStatus);

            // The hint uses DisplayCode independently of GetText, so empty text with a matching
            // code yields a hint that begins with a newline.
            var additionalInfo = GetAdditionalInfoFromCode(updateStatus.DisplayCode);
            if (string.IsNullOrWhiteSpace(additionalInfo))
            {
                return text;
            }

            return text + Environment.NewLine + additionalInfo;
        }

        public static string GetCode(string code)
        {
            if (string.IsNullOrWhiteSpace(code))
            {
                return string.Empty;
            }
            int intCode;
            // TryParse allows surrounding whitespace, so " 3010 " is also hidden, while
            // non-numeric codes such as a URL are returned unchanged.
            if (int.TryParse(code, out intCode))
            {
                if (intCode == 0 || intCode == 3010)
                {
                    return string.Empty;
                }
            }

            return code;
        }

        private static string ValueToString(UpdateStatus updateStatus)
        {
            switch (updateStatus.DisplayValue)
            {
                case UpdateStatusValue.InstallationRequested:
                    // The reboot flag is set on every loaded item by the list refresher from
                    // settings, so requested installations read differently while a reboot is
                    // pending.
                    return ResourcesHelper.LoadString(updateStatus.IsRebootRequired ?
                        "SwupUI.Status_InstallationWillStartAfterReboot" : "SwupUI.Status_Queued");
                case UpdateStatusValue.InstallationFailed:
                    return ResourcesHelper.LoadString("SwupUI.Status_InstallationFailed");
                case UpdateStatusValue.InstallationExecuting:
                    return ResourcesHelper.LoadString("SwupUI.Status_InstallationExecuting");
                case UpdateStatusValue.InstallationCompletedPendingReboot:
                    return ResourcesHelper.LoadString("SwupUI.Status_InstallationCompletedPendingReboot");
                case UpdateStatusValue.InstallationCanceled:
                    return ResourcesHelper.LoadString("SwupUI.Status_InstallationCanceled");
                case UpdateStatusValue.FileDownloading:
                    return ResourcesHelper.LoadString("SwupUI.Status_FileDownloading");
                case UpdateStatusValue.FileDownloadFailed:
                    return ResourcesHelper.LoadString("SwupUI.Status_FileDownloadFailed");
                case UpdateStatusValue.FileDownloadCompleted:
                    // A completed download is shown as preparing for installation rather than as
                    // download completed.
                    return ResourcesHelper.LoadString("SwupUI.Status_PreparingForInstallation");
                case UpdateStatusValue.FileManualDownloadRequired:
                    return ResourcesHelper.LoadString("SwupUI.Status_FileManualDownloadRequired");
                case UpdateStatusValue.InstallationCompleted:
                    return ResourcesHelper.LoadString("SwupUI.Status_InstallationCompleted");
                case UpdateStatusValue.InstallationWillContinueAfterReboot:
                    return ResourcesHelper.LoadString("SwupUI.Status_InstallationWillContinueAfterReboot");
                case UpdateStatusValue.FileValidationFailed:
                    return ResourcesHelper.LoadString("SwupUI.Status_FileValidationFailed");
                case UpdateStatusValue.FileIsMissing:
                    return ResourcesHelper.LoadString("SwupUI.Status_FileIsMissing");
                case UpdateStatusValue.InstallationHungUp:
                    return ResourcesHelper.LoadString("SwupUI.Status_InstallationHungUp");
                case UpdateStatusValue.InstallationExcluded:
                    return ResourcesHelper.LoadString("SwupUI.Status_InstallationExcluded");
                case UpdateStatusValue.PendingUserAction:
                    return ResourcesHelper.LoadString("SwupUI.Status_PendingUserAction");
                case UpdateStatusValue.Unknown:
                default:
                    return string.Empty;
            }
        }

        private static string GetErrorCodePart(UpdateStatus updateStatus)
        {
            // Downloadable statuses never show a code, and a whitespace-only code adds nothing.
            return string.IsNullOrWhiteSpace(updateStatus.DisplayCode) || updateStatus.IsDownloadable
                ? string.Empty
                : " (" + updateStatus.DisplayCode + ")";
        }

        private static string GetAdditionalInfoFromCode(string code)
        {
            if (string.IsNullOrWhiteSpace(code))
            {
                return string.Empty;
            }

            // The URI check runs before numeric parsing, so a code holding an absolute URL always
            // gets the manual-download hint.
            if (Uri.IsWellFormedUriString(code, UriKind.Absolute))
            {
                return ResourcesHelper.LoadString("SwupUI.Hint_ManualDownloadRequired");
            }

            int codeInt32;
            if (!int.TryParse(code, out codeInt32))
            {
                return string.Empty;
            }

            // Only these four numeric codes produce a hint; every other number gives an empty
            // string, so GetHint returns the text alone.
            switch(codeInt32)
            {
                case 1058:
                    return ResourcesHelper.LoadString("SwupUI.Hint_ServiceDisabled");

                case 12029:
                    return ResourcesHelper.LoadString("SwupUI.Hint_NoInternet");

                case 2359302:
                    return ResourcesHelper.LoadString("SwupUI.Hint_AlreadyInstalled");

                case 112:
                    return ResourcesHelper.LoadString("SwupUI.Hint_DiskFull");

                default:
                    return string.Empty;
            }
        }
    }
}

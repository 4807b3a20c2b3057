/*
 * Turns a bound UpdateStatus into display text for WPF: a localized string chosen by the status
 * value, followed by the status code in parentheses when a code is set. Convert rejects null input
 * and values outside UpdateStatusValue. ValueToString picks the resource string and
 * GetErrorCodePart formats the code suffix. Conversion runs one way only.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using JalviBex.SwupUI.Helpers;
using JalviBex.SwupUI.Model;

namespace JalviBex.SwupUI
{
    /// <summary>
    /// Convert UpdateItem status to displayed text
    /// </summary>
    public class UpdateStatusConverter : IValueConverter
    {
        #region IValueConverter members

        /// <summary>
        /// Convert UpdateItem status to displayed text
        /// </summary>
        public Object Convert(Object value, Type targetType, Object parameter, CultureInfo culture)
        {
            // A null value or target type yields null, so the binding shows nothing.
            if (value == null || targetType == null)
            {
                return null;
            }

            // The direct cast assumes the bound value is an UpdateStatus; any other type throws
            // InvalidCastException.
            UpdateStatus updateStatus = (UpdateStatus)value;

            // Numeric values not declared in UpdateStatusValue, such as one cast from an
            // out-of-range integer, are rejected here, before the switch.
            if (!Enum.IsDefined(typeof(UpdateStatusValue), updateStatus.Value))
            {
                return null;
            }

            String valuePart = ValueToString(updateStatus);

            // Empty text from Unknown, or a null or empty result from the resource lookup, is
            // returned without the suffix, so a code never appears on its own.
            if (String.IsNullOrEmpty(valuePart))
            {
                return valuePart;
            }

            // For example, InstallationFailed with Code "42" gives the loaded failure text
            // followed by " (42)".
            return valuePart + this.GetErrorCodePart(updateStatus);
        }

        /// <summary>
        /// Convert back isn't supported
        /// </summary>
        public Object ConvertBack(Object value, Type targetType, Object parameter, CultureInfo culture)
        {
            // Bindings that use this converter must be one-way, since writing a value back throws.
            throw new NotSupportedException();
        }

        #endregion

        #region Private implementation

        /// <summary>
        /// Get display string for UpdateStatus
        /// </summary>
        private String ValueToString(UpdateStatus updateStatus)
        {
            // Each declared status maps to a resource key made of SwupUI.Status_ plus the value
            // name; a new enum value without a case here falls to default and shows as empty text.
            switch (updateStatus.Value)
            {
                case UpdateStatusValue.InstallationRequested:
                    return ResourcesHelper.LoadString("SwupUI.Status_InstallationRequested");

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
                    return ResourcesHelper.LoadString("SwupUI.Status_FileDownloadCompleted");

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

                // Default shares the Unknown branch, so any value without its own case gets the
                // same empty result.
                default:
                case UpdateStatusValue.Unknown:
                    return String.Empty;
            }
        }

        /// <summary>
        /// Format status code
        /// </summary>
        private String GetErrorCodePart(UpdateStatus updateStatus)
        {
            // Null, empty or whitespace-only codes add nothing to the text.
            if (String.IsNullOrWhiteSpace(updateStatus.Code))
            {
                return String.Empty;
            }

            return " (" + updateStatus.Code + ")";
        }
       
        #endregion
    }
}

/*
 * Turns the nullable subscription-validity setting into the license status entry, which is always
 * visible. UpdateStatus reads the value once and maps null to an unknown state, false to a warning
 * with an expired-license product status, and true to success with an OK product status.
 */
using JalviBex.Api;
using System;
using System.Windows;


namespace JalviBex.UI.Main.Corporate.ViewModel.Status
{
    public sealed class RdrLicenseStatusInfo : SettingBasedStatusInfo
    {
        public static readonly MessageId Unknown = MessageId.Unknown;
        public static readonly MessageId Valid = MessageId.Valid;
        public static readonly MessageId Invalid = MessageId.Invalid;

        private const string _licenseStatusSettingName = "status.windows.secl.subscription.valid";
        private const string _automationId = "MainUI.StatusDetails.LicenseStatus";

        public RdrLicenseStatusInfo(ISettings settings) : base(settings)
        {
            AutomationId = _automationId;
            SubscribeForChanges(_licenseStatusSettingName);
        }

        protected override void UpdateStatus()
        {            
            Visibility = Visibility.Visible;
            // Read once into a local so that all the checks below see the same value.
            var licenseStatus = Settings.GetValue<bool?>(_licenseStatusSettingName);

            if (licenseStatus == null)
            {
                // Uses StatusSeverity.Unknown, whereas the other unknown cases among these entries
                // use Information.
                Severity = StatusSeverity.Unknown;
                Image = AquireImage(StatusImage.Progress);
                Message = GetMessage(MessageId.Unknown);
                MainStatus = RdrProductStatus.Unknown;
            }
            else if (licenseStatus == false)            
            {
                // A false value sets the overall product status to LicenseExpired.
                Severity = StatusSeverity.Warning;
                Image = AquireImage(StatusImage.Warning);
                Message = GetMessage(MessageId.Invalid);
                MainStatus = RdrProductStatus.LicenseExpired;
            }
            else
            {
                Severity = StatusSeverity.Success;
                Image = AquireImage(StatusImage.Success);
                Message = GetMessage(MessageId.Valid);
                MainStatus = RdrProductStatus.OK;
            }
        }

        public enum MessageId
        {
            Unknown,
            Valid,
            Invalid
        }
    }
}

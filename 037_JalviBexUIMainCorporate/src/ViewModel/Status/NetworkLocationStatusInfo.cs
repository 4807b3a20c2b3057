/*
 * Shows the current network location, read as a string setting, as an information-level status
 * entry; the entry is collapsed whenever that setting is null or empty.
 */
using JalviBex.Api;
using System.Windows;

namespace JalviBex.UI.Main.Corporate.ViewModel.Status
{
    public class NetworkLocationStatusInfo : SettingBasedStatusInfo
    {
        public static readonly MessageId Location = MessageId.Location;
        private const string _automationId = "MainUI.StatusDetails.NetworkLocation";
        private const string _networkLocationStatusSettingName = "status.windows.network_location_settings.location";

        public NetworkLocationStatusInfo(ISettings settings) : base(settings)
        {
            AutomationId = _automationId;
            SubscribeForChanges(_networkLocationStatusSettingName);
        }

        public string NetworkLocation
        {
            get { return Settings.GetValue<string>(_networkLocationStatusSettingName); }
        }

        protected override void UpdateStatus()
        {
            // Only visibility depends on the value: severity, image and message are the same for
            // every location, and MainStatus is not set by this class.
            Visibility = string.IsNullOrEmpty(NetworkLocation) ? Visibility.Collapsed : Visibility.Visible;
            Severity = StatusSeverity.Information;
            Image = AquireImage(StatusImage.Information);
            Message = GetMessage(MessageId.Location);
        }

        public enum MessageId
        {
            Location
        }
    }
}

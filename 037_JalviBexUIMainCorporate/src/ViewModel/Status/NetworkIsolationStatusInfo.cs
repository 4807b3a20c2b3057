/*
 * Turns a nullable network-isolation flag from the settings store into a status entry for the
 * corporate main UI. The constructor registers the flag's setting name with the base class's
 * change subscription. UpdateStatus then maps the three flag states (null, true, false) to a
 * severity, an image, a localized message element and an overall product status. The
 * showOnlyOnIsolation option hides the entry except while the machine is isolated.
 */
using JalviBex.Api;
using System;
using System.Windows;

namespace JalviBex.UI.Main.Corporate.ViewModel.Status
{
    public class NetworkIsolationStatusInfo : SettingBasedStatusInfo
    {
        public static readonly MessageId Unknown = MessageId.Unknown;
        public static readonly MessageId Connected = MessageId.Connected;
        public static readonly MessageId Isolated = MessageId.Isolated;
        private const string _automationId = "MainUI.StatusDetails.NetworkIsolation";
        private const string _networkIsolationStatusSettingName = "status.windows.firewall.network_isolation.enabled";
        /// <summary>
        /// When true, the entry is collapsed in the unknown and connected states and appears only
        /// while isolated.
        /// </summary>
        private readonly bool _showOnlyOnIsolation;

        public NetworkIsolationStatusInfo(ISettings settings, bool showOnlyOnIsolation) : base(settings)
        {
            AutomationId = _automationId;
            _showOnlyOnIsolation = showOnlyOnIsolation;
            SubscribeForChanges(_networkIsolationStatusSettingName);
        }

        public bool? IsIsolatedFromNetwork
        {
            // Returns null when the setting has no value, which UpdateStatus treats as the unknown
            // state.
            get { return Settings.GetValue<bool?>(_networkIsolationStatusSettingName); }
        }

        protected override void UpdateStatus()
        {
            // Sets the default visibility first; the isolated branch below forces Visible, so
            // isolation is shown even when _showOnlyOnIsolation is set.
            Visibility = _showOnlyOnIsolation ? Visibility.Collapsed : Visibility.Visible;
            if (IsIsolatedFromNetwork == null)
            {
                Severity = StatusSeverity.Information;
                Image = AquireImage(StatusImage.Progress);
                Message = GetMessage(MessageId.Unknown);
                MainStatus = RdrProductStatus.Unknown;
            }
            else if (IsIsolatedFromNetwork == true)
            {
                Severity = StatusSeverity.Warning;
                Image = AquireImage(StatusImage.Warning);
                Message = GetMessage(MessageId.Isolated);
                MainStatus = RdrProductStatus.NetworkIsolation;
                Visibility = Visibility.Visible;
            }
            else
            {
                Severity = StatusSeverity.Success;
                Image = AquireImage(StatusImage.Success);
                Message = GetMessage(MessageId.Connected);
                MainStatus = RdrProductStatus.OK;
            }
        }

        public enum MessageId
        {
            Unknown,
            Connected,
            Isolated
        }
    }
}

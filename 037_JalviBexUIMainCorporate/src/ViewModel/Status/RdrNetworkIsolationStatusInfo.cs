/*
 * Turns a nullable boolean setting for network isolation into a status entry. The constructor
 * subscribes to that setting, and UpdateStatus reads it and sets severity, image, message and
 * overall product status. Null maps to information and unknown, true to a warning and network
 * isolation, and false to success and OK.
 */
using JalviBex.Api;
using System.Windows;

namespace JalviBex.UI.Main.Corporate.ViewModel.Status
{
    public class RdrNetworkIsolationStatusInfo : SettingBasedStatusInfo
    {
        private static readonly string _automationId = "MainUI.StatusDetails.NetworkIsolation";
        /// <summary>
        /// IsIsolatedFromNetwork reads this key and the constructor subscribes to it, so both use
        /// the same setting.
        /// </summary>
        private static string _networkIsolationStatusSettingName = "status.windows.firewall.network_isolation.enabled";

        public enum MessageId
        {
            Unknown,
            Connected,
            Isolated,
        }

        /// <summary>
        /// UpdateStatus passes these static aliases of the enum members to GetMessage to pick the
        /// text.
        /// </summary>
        public static readonly MessageId Unknown = MessageId.Unknown;
        public static readonly MessageId Connected = MessageId.Connected;
        public static readonly MessageId Isolated = MessageId.Isolated;

        public RdrNetworkIsolationStatusInfo(ISettings settings) : base(settings)
        {
            AutomationId = _automationId;
            SubscribeForChanges(_networkIsolationStatusSettingName);
        }

        public bool? IsIsolatedFromNetwork
        {
            get
            {
                // Null is the fallback value given to GetValue, and UpdateStatus shows a null
                // result as unknown, not as connected.
                return Settings.GetValue<bool?>(_networkIsolationStatusSettingName, null);
            }
        }

        protected override void UpdateStatus()
        {
            // The entry is made visible in all three cases, so it shows even while the state is
            // unknown.
            Visibility = Visibility.Visible;

            if (IsIsolatedFromNetwork == null)
            {
                Severity = StatusSeverity.Information;
                Image = AquireImage(StatusImage.Progress);
                Message = GetMessage(Unknown);
                MainStatus = RdrProductStatus.Unknown;
            }
            else if (IsIsolatedFromNetwork == true)
            {
                Severity = StatusSeverity.Warning;
                Image = AquireImage(StatusImage.Warning);
                Message = GetMessage(Isolated);
                MainStatus = RdrProductStatus.NetworkIsolation;
            }
            else
            {
                // This branch runs only for an explicit false, because null was handled first.
                Severity = StatusSeverity.Success;
                Image = AquireImage(StatusImage.Success);
                Message = GetMessage(Connected);
                MainStatus = RdrProductStatus.OK;
            }
        }
    }
}

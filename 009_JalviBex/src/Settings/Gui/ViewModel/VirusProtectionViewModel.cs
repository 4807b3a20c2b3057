/*
 * Backs the virus protection page with one setting-bound model that exposes four on/off switches,
 * each mapped to its own full setting key.
 */
using JalviBex.Settings.Model;
using JalviBex.UI.Settings.ViewModel;
using JalviBex.Api;

namespace JalviBex.Settings.Gui.ViewModel
{
    /// <summary>
    /// Builds the model once in the constructor from the given settings and exposes it for binding
    /// through a property with a private setter.
    /// </summary>
    internal class VirusProtectionViewModel : PropertyNotifyBase
    {
        public VirusProtectionViewModel(ISettings systemSettings)
        {
            AntiVirusSettings = new AntiVirusSettingsModel(systemSettings);
        }

        public AntiVirusSettingsModel AntiVirusSettings { get; private set; }

        /// <summary>
        /// Like UpdateSettingsModel, it has no class-level setting name, so each property carries
        /// its full key. The getters and setters delegate to the SettingsModel base.
        /// </summary>
        public class AntiVirusSettingsModel : SettingsModel
        {
            public AntiVirusSettingsModel(JalviBex.Api.ISettings settings)
                : base(settings)
            {
            }

            [SettingName("windows.realtime_scanning.scanning_enabled", Listen = true)]
            public bool ScanningEnabled
            {
                get { return GetPropertySettingValue<bool>(); }

                set { SetPropertySettingValue(value); }
            }

            [SettingName("windows.realtime_scanning.deepguard.deepguard_enabled", Listen = true)]
            public bool DeepguardEnabled
            {
                get { return GetPropertySettingValue<bool>(); }

                set { SetPropertySettingValue(value); }
            }

            /// <summary>
            /// This property reads the advanced_behavior_blocking key, not a key that matches its
            /// own name.
            /// </summary>
            [SettingName("windows.advanced_behavior_blocking.enabled", Listen = true)]
            public bool DataguardEnabled
            {
                get { return GetPropertySettingValue<bool>(); }

                set { SetPropertySettingValue(value); }
            }

            [SettingName("windows.web_traffic_scanning.enabled", Listen = true)]
            public bool WebTrafficScanningEnabled
            {
                get { return GetPropertySettingValue<bool>(); }

                set { SetPropertySettingValue(value); }
            }
        }
    }
}

/*
 * Typed access to the two settings that control the proxy used for agent communication, with each
 * property bound to its key by a SettingName attribute.
 */
using JalviBex.Api;
using JalviBex.Settings.Model;

namespace JalviBex.SwupUI
{
    class SwupPmProxySettings : SettingsModel, ISwupPmProxySettings
    {
        public SwupPmProxySettings(ISettings settings) : base(settings) { }

        /// <summary>
        /// Held as a string, not a bool; IsPmProxyEnabled treats only "never" as off.
        /// </summary>
        [SettingName("windows.software_updater.communication.use_pm_proxy", Listen = true)]
        public string UsePmProxy
        {
            get => GetPropertySettingValue<string>();
            set => SetPropertySettingValue(value);
        }

        [SettingName("windows.software_updater.communication.pm_proxy_url", Listen = true)]
        public string PmProxyUrl
        {
            get => GetPropertySettingValue<string>();
            set => SetPropertySettingValue(value);
        }
    }
}

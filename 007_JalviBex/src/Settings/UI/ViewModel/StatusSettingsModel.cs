/*
 * Exposes the Windows antivirus protection status as a string property, read through the base
 * settings model under the named setting.
 */
using JalviBex.Api;
using JalviBex.Settings.Model;

namespace JalviBex.Settings.UI.ViewModel
{
    public class StatusSettingsModel : SettingsModel
    {
        public StatusSettingsModel(ISettings settings) : base(settings)
        {

        }

        [SettingName("status.windows.av.computer_security_protection_status", Listen = true)]
        public string ProtectionState { get => GetPropertySettingValue<string>(nameof(ProtectionState)); }
    }
}

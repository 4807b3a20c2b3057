/*
 * Exposes the computer security protection status setting as a read-only string with Listen set on
 * its attribute, so the view can display it but never write it.
 */
using JalviBex.Api;
using JalviBex.Settings.Model;

namespace JalviBex.UI.Settings.ViewModel
{
    public class StatusSettingsModel : SettingsModel
    {
        public StatusSettingsModel(ISettings settings)
            : base(settings)
        {
        }

        [SettingName("status.windows.av.computer_security_protection_status", Listen = true)]
        public string ProtectionState
        {
            get { return GetPropertySettingValue<string>(); }
        }
    }
}

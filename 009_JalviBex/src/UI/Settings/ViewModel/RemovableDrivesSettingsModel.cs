/*
 * Exposes the notify_mount setting under the windows.antivirus.removable_drives attribute as one
 * bindable bool, read and written through the base SettingsModel property helpers.
 */
using JalviBex.Api;
using JalviBex.Settings.Model;

namespace JalviBex.UI.Settings.ViewModel
{
    [SettingName("windows.antivirus.removable_drives", Listen = true)]
    public class RemovableDrivesSettingsModel : SettingsModel
    {
        public RemovableDrivesSettingsModel(ISettings settings)
            : base(settings)
        {
        }

        [SettingName("notify_mount")]
        public bool NotifyMount
        {
            get { return GetPropertySettingValue<bool>(); }
            set { SetPropertySettingValue(value); }
        }
    }
}

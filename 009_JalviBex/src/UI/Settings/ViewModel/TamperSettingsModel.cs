/*
 * Exposes the tamper protection enabled setting as a read-write bool. It also exposes Activated,
 * which is true only when the application resource Settings.TamperProtection.Activated exists and
 * equals boolean true; a missing resource gives false.
 */
using System.Windows;
using JalviBex.Api;
using JalviBex.Settings.Model;

namespace JalviBex.UI.Settings.ViewModel
{
    /// <summary>
    /// Represents the application level tamper settings.
    /// </summary>
    public class TamperSettingsModel : SettingsModel
    {
        public TamperSettingsModel(ISettings settings)
            : base(settings)
        {
        }

        [SettingName("windows.general_settings.tamper_protection.enabled", Listen = true)]
        public bool Enabled
        {
            get
            {
                return GetPropertySettingValue<bool>();
            }

            set
            {
                SetPropertySettingValue(value);
            }
        }

        /// <summary>
        /// Not backed by a setting, so nothing here raises a change for it.
        /// </summary>
        public bool Activated
        {
            get
            {
                return object.Equals(Application.Current.TryFindResource("Settings.TamperProtection.Activated"), true);
            }
        }
    }
}

/*
 * Exposes the "enabled" value of the "windows.performance_mode" settings group as a bool property
 * that reads and writes through the base settings model.
 */
using JalviBex.Settings.Model;
using JalviBex.Api;

namespace JalviBex.UI.Settings.ViewModel
{
    [SettingName("windows.performance_mode", Listen = true)]
    public class PerformanceModeSettingsModel : SettingsModel
    {
        /// <summary>
        /// The settings store is handed to the base model, which both property accessors go
        /// through.
        /// </summary>
        public PerformanceModeSettingsModel(ISettings settings)
            : base(settings)
        {
        }

       /// <summary>
       ///  Whether PM mode if enabled/disabled
       /// </summary>
        [SettingName("enabled")]
        public bool Enabled
        {
            get { return GetPropertySettingValue<bool>(); }
            set { SetPropertySettingValue<bool>(value); }
        }
    }
}

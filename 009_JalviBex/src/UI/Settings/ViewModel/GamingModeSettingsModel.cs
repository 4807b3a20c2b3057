using JalviBex.Settings.Model;
using JalviBex.Api;

namespace JalviBex.UI.Settings.ViewModel
{
    /// <summary>
    /// Listen = true keeps the timer start value current while gaming mode is switched on or off
    /// elsewhere.
    /// </summary>
    [SettingName("status.windows.gaming_mode", Listen = true)]
    public class GamingModeSettingsModel : SettingsModel
    {
        public GamingModeSettingsModel(ISettings settings)
            : base(settings)
        {
        }

        /// <summary>
        /// This setting tells when GM was started, for GM timer
        /// </summary>
        [SettingName("start_timestamp")]
        public long StartTimestamp
        {
            get { return GetPropertySettingValue<long>(); }
            set { SetPropertySettingValue<long>(value); }
        }
    }
}

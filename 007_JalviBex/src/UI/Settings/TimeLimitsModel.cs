/*
 * Binds the time-limit settings: an on/off switch, a single daily quota that is shown from one day
 * but written to all seven, and the nested curfew model built on the same settings.
 */
using JalviBex.Api;
using JalviBex.Settings.Model;

namespace JalviBex.UI.Settings
{
    [SettingName("common.time", Listen = true)]
    public class TimeLimitsModel : SettingsModel
    {
        public TimeLimitsModel(ISettings settings) : base(settings)
        {
            Curfews = new CurfewsModel(settings);
        }

        [SettingName("enabled")]
        public bool Enabled
        {
            // Do not remove - needed for data binding
            get { return GetPropertySettingValue<bool>(); }
            set { SetPropertySettingValue(value); }
        }

        /// <summary>
        /// The getter reads only Sunday's quota, so when the days hold different values the UI
        /// shows Sunday's. Setting it makes all seven days equal.
        /// </summary>
        [SettingName("quota.sunday.duration")]
        public long Quota
        {
            // Do not remove - needed for data binding
            get { return GetPropertySettingValue<long>(); }
            set
            {
                Settings.SetValue("common.time.quota.sunday.duration", value);
                Settings.SetValue("common.time.quota.monday.duration", value);
                Settings.SetValue("common.time.quota.tuesday.duration", value);
                Settings.SetValue("common.time.quota.wednesday.duration", value);
                Settings.SetValue("common.time.quota.thursday.duration", value);
                Settings.SetValue("common.time.quota.friday.duration", value);
                Settings.SetValue("common.time.quota.saturday.duration", value);
            }
        }

        public CurfewsModel Curfews { get; set; }
    }
}

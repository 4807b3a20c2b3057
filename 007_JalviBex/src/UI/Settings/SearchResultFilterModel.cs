/*
 * Exposes the search-result filter switch as one boolean, stored under the
 * windows.browsing_protection.search_result_filter prefix.
 */
using JalviBex.Api;
using JalviBex.Settings.Model;

namespace JalviBex.UI.Settings
{
    [SettingName("windows.browsing_protection.search_result_filter", Listen = true)]
    public class SearchResultFilterModel : SettingsModel
    {
        public SearchResultFilterModel(ISettings settings) : base(settings)
        {
        }

        [SettingName("enabled")]
        public bool Enabled
        {
            // Do not remove - needed for data binding
            get { return GetPropertySettingValue<bool>(); }
            set { SetPropertySettingValue(value); }
        }
    }
}

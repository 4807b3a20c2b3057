/*
 * Exposes the browsing-protection settings as bindable properties. The four boolean properties
 * each read and write one setting through the SettingsModel base, keyed by their short SettingName
 * under the class-level windows.browsing_protection prefix. The URL property is read-only and
 * turns its stored string into an absolute Uri.
 */
using JalviBex.Api;
using JalviBex.Settings.Model;
using System;

namespace JalviBex.UI.Settings
{

    [SettingName("windows.browsing_protection", Listen = true)]
    public class BrowsingProtectionModel : SettingsModel
    {
        public BrowsingProtectionModel(ISettings settings) : base(settings)
        {
        }

        [SettingName("enabled")]
        public bool Enabled
        {
            // Do not remove - needed for data binding
            get { return GetPropertySettingValue<bool>(); }
            set { SetPropertySettingValue(value); }
        }

        [SettingName("web_content_control.child_mode")]
        public bool ChildMode
        {
            // Do not remove - needed for data binding
            get { return GetPropertySettingValue<bool>(); }
            set { SetPropertySettingValue(value); }
        }

        [SettingName("fragfinn.activated")]
        public bool FragfinnActivated
        {
            // Do not remove - needed for data binding
            get { return GetPropertySettingValue<bool>(); }
            set { SetPropertySettingValue(value); }
        }

        [SettingName("fragfinn.enabled")]
        public bool FragfinnEnabled
        {
            // Do not remove - needed for data binding
            get { return GetPropertySettingValue<bool>(); }
            set { SetPropertySettingValue(value); }
        }

        [SettingName("fragfinn.url")]
        public Uri FragfinnUrl
        {
            get
            {
                string url = GetPropertySettingValue<string>();
                if (!url.Contains("://"))
                {
                    url = $"https://{url}";
                }
                return new Uri(url, UriKind.Absolute);
            }
        }
    }
}

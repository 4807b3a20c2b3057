/*
 * Gives the internet protection page its data. It wraps the system settings in a nested settings
 * model whose properties read and write browsing and banking protection values. It also exposes an
 * application resource flag for the clipboard option.
 */
using JalviBex.Api;
using JalviBex.Settings.Model;

namespace JalviBex.Settings.Gui.ViewModel
{
    class InternetProtectionViewModel : PropertyNotifyBase
    {
        public InternetProtectionViewModel(ISettings systemSettings)
        {
            // Built once per view model; the page binds through this object for every setting it
            // shows.
            BrowsingProtectionSettings = new BrowsingProtectionSettingsModel(systemSettings);
        }

        public BrowsingProtectionSettingsModel BrowsingProtectionSettings { get; private set; }

        public bool? ClearClipboardActivated
        {
            // Null when the resource is missing or is not a bool, so bindings must tolerate a
            // third state.
            get { return System.Windows.Application.Current.TryFindResource("Settings.ClearClipboardAfterBanking.activated") as bool?; }
        }

        /// <summary>
        /// The class-level SettingName carries Listen = true, while the properties carry only
        /// names, so the properties below share that one class-level attribute.
        /// </summary>
        [SettingName("windows.browsing_protection", Listen = true)]
        public class BrowsingProtectionSettingsModel : SettingsModel
        {
            public BrowsingProtectionSettingsModel(ISettings settings)
                : base(settings)
            {
            }

            /// <summary>
            /// None of the properties has a field of its own; every get and set goes through the
            /// base helpers, and the attribute on each property is all that distinguishes one
            /// setting from another.
            /// </summary>
            [SettingName("activated")]
            public bool BrowsingProtectionActivated
            {
                get { return GetPropertySettingValue<bool>(); }
                set { SetPropertySettingValue(value); }
            }

            [SettingName("enabled")]
            public bool BrowsingProtectionEnabled
            {
                get { return GetPropertySettingValue<bool>(); }
                set { SetPropertySettingValue(value); }
            }

            [SettingName("block_suspicious_websites")]
            public bool BlockSuspicious
            {
                get { return GetPropertySettingValue<bool>(); }
                set { SetPropertySettingValue(value); }
            }
            [SettingName("block_illegal_websites")]
            public bool BlockIllegal
            {
                get { return GetPropertySettingValue<bool>(); }
                set { SetPropertySettingValue(value); }
            }
            [SettingName("show_link_reputations_on_search_results")]
            public bool ShowLinkReputations
            {
                get { return GetPropertySettingValue<bool>(); }
                set { SetPropertySettingValue(value); }
            }

            /// <summary>
            /// Dotted names group the four banking options under one prefix within the same
            /// settings model.
            /// </summary>
            [SettingName("banking_protection.activated")]
            public bool BankingProtectionActivated
            {
                get { return GetPropertySettingValue<bool>(); }
                set { SetPropertySettingValue(value); }
            }
            [SettingName("banking_protection.enabled")]
            public bool BankingProtectionEnabled
            {
                get { return GetPropertySettingValue<bool>(); }
                set { SetPropertySettingValue(value); }
            }
            [SettingName("banking_protection.allow_all_internet_connections")]
            public bool BankingProtectionAllowAll
            {
                get { return GetPropertySettingValue<bool>(); }
                set { SetPropertySettingValue(value); }
            }
            [SettingName("banking_protection.clear_clipboard_after_banking_session")]
            public bool BankingProtectionClearClipboard
            {
                get { return GetPropertySettingValue<bool>(); }
                set { SetPropertySettingValue(value); }
            }
        }
    }
}

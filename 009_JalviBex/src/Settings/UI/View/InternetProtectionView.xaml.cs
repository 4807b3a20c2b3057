/*
 * Code-behind of the internet protection settings page, which reads two activation flags from the
 * system settings once at construction and hides the page when both are off. Its data context is
 * an InternetProtectionViewModel over the same system settings.
 */
using JalviBex.UI.Settings;

namespace JalviBex.Settings.UI.View
{
    [SettingsPlugin("InternetProtectionView", 30, HelpTopic = "SETTINGS_SECURE_BROWSING")]
    public sealed partial class InternetProtectionView : SettingsPluginView
    {
        private SettingsContext _settingsContext;
        private readonly bool _visible = true;

        public InternetProtectionView(SettingsContext context)
        {
            _settingsContext = context;
            InitializeComponent();

            // Both flags default to true when absent, so the page shows unless settings explicitly
            // turn both features off.
            var browsingProtection = context.SystemSettings.GetValue<bool>("windows.browsing_protection.activated", true);
            var bankingProtection = context.SystemSettings.GetValue<bool>("windows.browsing_protection.banking_protection.activated", true);

            var visible = browsingProtection || bankingProtection;

            _visible = visible;
        }

        /// <summary>
        /// Falls back to the literal title when the resource lookup returns nothing.
        /// </summary>
        public override string Title { get { return TryFindResource("Settings.InternetProtection.Title") as string ?? "►Internet protection"; } }

        public override bool IsVisible
        {
            get { return _visible; }
        }

        public override System.Windows.FrameworkElement Icon { get { return TryFindResource("InternetProtectionViewIcon") as System.Windows.FrameworkElement; } }

        protected override object CreateDataContext()
        {
            return new ViewModel.InternetProtectionViewModel(_settingsContext.SystemSettings);
        }
    }
}

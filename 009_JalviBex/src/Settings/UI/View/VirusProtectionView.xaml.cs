/*
 * Code-behind of the virus protection settings page, which stores the settings context at
 * construction and later builds a VirusProtectionViewModel over its system settings as the data
 * context.
 */
using JalviBex.UI.Settings;

namespace JalviBex.Settings.UI.View
{
    [SettingsPlugin("VirusProtectionView", 10, HelpTopic = "SETTINGS_VIRUSES_THREATS")]
    public sealed partial class VirusProtectionView : SettingsPluginView
    {
        public VirusProtectionView(SettingsContext context)
        {
            _settingsContext = context;
            InitializeComponent();
        }

        public override string Title { get { return TryFindResource("Settings.VirusProtection.Title") as string ?? "►Virus protection"; } }

        /// <summary>
        /// Reads only this view's own Resources, not ancestor dictionaries as the TryFindResource
        /// call in Title does.
        /// </summary>
        public override System.Windows.FrameworkElement Icon { get { return Resources["VirusProtectionViewIcon"] as System.Windows.FrameworkElement; } }

        protected override object CreateDataContext()
        {
            var systemSettings = _settingsContext.SystemSettings;

            return new ViewModel.VirusProtectionViewModel(systemSettings);
        }

        private SettingsContext _settingsContext;
    }
}

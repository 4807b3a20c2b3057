/*
 * Code-behind of the privacy settings page, which keeps the settings context from its constructor
 * and later builds a PrivacyViewModel over its system settings as the data context.
 */
using JalviBex.UI.Settings;

namespace JalviBex.Settings.UI.View
{
    [SettingsPlugin("PrivacyView", 70, HelpTopic = "SETTINGS_PRIVACY")]
    public sealed partial class PrivacyView : SettingsPluginView
    {
        public PrivacyView(SettingsContext context)
        {
            _settingsContext = context;
            InitializeComponent();
        }


        public override string Title { get { return TryFindResource("Settings.Privacy.Title") as string ?? "►Privacy"; } }

        /// <summary>
        /// Unlike Title, this reads only the view's own Resources dictionary rather than searching
        /// up the element tree.
        /// </summary>
        public override System.Windows.FrameworkElement Icon { get { return Resources["PrivacyViewIcon"] as System.Windows.FrameworkElement; } }

        protected override object CreateDataContext()
        {
            var systemSettings = _settingsContext.SystemSettings;

            return new ViewModel.PrivacyViewModel(systemSettings);
        }

        private SettingsContext _settingsContext;
    }
}

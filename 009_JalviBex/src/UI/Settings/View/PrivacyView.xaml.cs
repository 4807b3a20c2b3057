/*
 * Privacy settings page that takes its title and icon from resources and builds a PrivacyViewModel
 * over the system settings as its data context.
 */
using System;
using System.Windows;
using JalviBex.UI.Settings.ViewModel;
using JalviBex.UI.Settings.Model;

namespace JalviBex.UI.Settings.View
{
    [SettingsPluginAttribute("PrivacyView", 70, HelpTopic = "SETTINGS_PRIVACY")]
    public sealed partial class PrivacyView : SettingsPluginView
    {
        private readonly SettingsContext _settingsContext;

        public PrivacyView(SettingsContext context)
        {
            _settingsContext = context;
            
            InitializeComponent();
        }

        public override String Title
        {
            get
            {
                return TryFindResource("Settings.Privacy.Title") as String ?? "►Privacy";
            }
        }

        public override FrameworkElement Icon
        {
            get
            {
                // Looks the icon up only in this page's own resource dictionary, whereas Title
                // searches upward through TryFindResource.
                return Resources["PrivacyViewIcon"] as FrameworkElement;
            }
        }

        protected override Object CreateDataContext()
        {
            return new PrivacyViewModel(_settingsContext.SystemSettings);
        }
    }
}

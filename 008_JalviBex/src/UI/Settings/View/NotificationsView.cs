/*
 * Adds a notifications page to settings, shown only when the system setting
 * "windows.secl.login.enabled" is true, with false when the key is missing. It takes its icon and
 * title from resources and falls back to a literal title. Its data context edits user settings,
 * not system settings.
 */
using JalviBex.Api;
using JalviBex.Settings.Model;
using JalviBex.UI.Settings.ViewModel;
using System;
using System.Windows;

namespace JalviBex.UI.Settings.View
{
    [SettingsPlugin("NotificationsView", 60, HelpTopic = "SETTINGS_NOTIFICATIONS")]
    public sealed partial class NotificationsView : SettingsPluginView
    {
        private readonly bool _visible;
        private SettingsContext _settingsContext;

        public NotificationsView(SettingsContext context)
        {
            // Rejecting null here keeps _settingsContext set for CreateDataContext.
            if (context == null)
                throw new ArgumentNullException("context");

            _settingsContext = context;
            InitializeComponent();
            // Visibility is read once, so a later change to this setting does not show or hide an
            // existing view.
            _visible = context.SystemSettings.GetValue<bool>("windows.secl.login.enabled", false);
        }

        public override bool IsVisible
        {
            get { return _visible; }
        }

        public override FrameworkElement Icon
        {
            get { return TryFindResource("NotificationsViewIcon") as FrameworkElement; }
        }

        public override string Title
        {
            // The literal is used when the resource is missing or is not a string.
            get { return TryFindResource("Settings.Notifications.Title") as String ?? "►Notifications"; }
        }

        protected override object CreateDataContext()
        {
            return new NotificationsViewModel(_settingsContext.UserSettings);
        }
    }
}

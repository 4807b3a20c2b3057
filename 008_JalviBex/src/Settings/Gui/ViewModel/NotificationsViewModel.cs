/*
 * Wraps the user settings in a model with one boolean property, so the Notifications view can bind
 * to the marketing-messages switch.
 */
using JalviBex.Api;
using JalviBex.Settings.Model;
using NLog;

namespace JalviBex.Settings.Gui.ViewModel
{
    internal sealed class NotificationsViewModel
    {
        private static Logger _logger = LogManager.GetCurrentClassLogger();

        public NotificationsViewModel(ISettings userSettings)
        {
            // Built once per view model, and the private setter keeps the instance that bindings
            // see stable.
            NotificationSettings = new NotificationSettingsModel(userSettings);
        }

        public NotificationSettingsModel NotificationSettings { get; private set; }

        public class NotificationSettingsModel : SettingsModel
        {
            public NotificationSettingsModel(ISettings settings)
                    : base(settings) { }

            [SettingName("windows.notifications.marketing_messages.enabled", Listen = true)]
            public bool MarketingMessagesEnabled
            {
                // The accessors pass no key; the SettingName attribute above the property names
                // the setting.
                get { return GetPropertySettingValue<bool>(); }
                set { SetPropertySettingValue(value); }
            }
        }
    }    
}

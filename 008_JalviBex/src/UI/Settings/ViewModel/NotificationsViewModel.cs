/*
 * Wraps the given user settings in a model with one boolean, whether marketing messages are
 * enabled. The model is tied to the "windows.notifications.marketing_messages.enabled" key.
 */
using JalviBex.Api;
using JalviBex.Settings.Model;

namespace JalviBex.UI.Settings.ViewModel
{
    internal sealed class NotificationsViewModel
    {
        public NotificationsViewModel(ISettings userSettings)
        {
            NotificationSettings = new NotificationSettingsModel(userSettings);
        }

        /// <summary>
        /// Set only in the constructor.
        /// </summary>
        public NotificationSettingsModel NotificationSettings { get; private set; }

        public class NotificationSettingsModel : SettingsModel
        {
            public NotificationSettingsModel(ISettings settings) : base(settings)
            {
            }

            [SettingName("windows.notifications.marketing_messages.enabled", Listen = true)]
            public bool MarketingMessagesEnabled
            {
                // No key is passed here.
                get { return GetPropertySettingValue<bool>(); }
                set { SetPropertySettingValue(value); }
            }
        }
    }
}

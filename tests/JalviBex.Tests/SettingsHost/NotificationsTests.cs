using System.Collections.Generic;
using JalviBex.Api;
using JalviBex.Api.Stub;
using JalviBex.UI.Settings.ViewModel;
using Xunit;

namespace JalviBex.Tests.SettingsHost
{
    /// <summary>
    /// 008: the marketing messages switch on the user settings.
    /// </summary>
    public class NotificationsTests
    {
        [Fact]
        public void MarketingSwitchFollowsUserSetting()
        {
            const string name = "windows.notifications.marketing_messages.enabled";
            var stub = new SettingsProviderStub();
            var settings = new NotificationsViewModel(new SettingsApi(stub)).NotificationSettings;
            // A setting that was never written reads false.
            Assert.False(settings.MarketingMessagesEnabled);

            settings.MarketingMessagesEnabled = true;
            Assert.True(stub.GetBool(name));

            var raised = new List<string>();
            settings.PropertyChanged += (sender, args) => raised.Add(args.PropertyName);
            stub.SetBool(name, false);
            stub.InvokeSubscriptionHandlers(name);
            // Only this property is raised for the store change.
            Assert.Equal(new[] { "MarketingMessagesEnabled" }, raised);
            Assert.False(settings.MarketingMessagesEnabled);
        }
    }
}

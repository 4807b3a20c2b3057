using System.Collections.Generic;
using System.ComponentModel;
using JalviBex.Api;
using JalviBex.Api.Stub;
using JalviBex.NetworkIsolationUI;
using Xunit;

namespace JalviBex.Tests.SmallApps
{
    public class NetworkIsolationTests
    {
        private const string MessageSetting = "windows.firewall.network_isolation.message";
        private const string EnabledSetting = "status.windows.firewall.network_isolation.enabled";

        [Fact]
        public void NoticeShowsTheMessageAndFollowsItsChanges()
        {
            var stub = new SettingsProviderStub();
            stub.SetString(MessageSetting, "Isolated");
            stub.SetBool(EnabledSetting, true);
            using (var viewModel = new MainViewModel(new SettingsApi(stub)))
            {
                var model = viewModel.NetworkIsolation;
                Assert.Equal("Isolated", model.Message);
                Assert.True(model.Enabled);

                var changed = new List<string>();
                ((INotifyPropertyChanged)model).PropertyChanged += (s, e) => changed.Add(e.PropertyName);
                stub.SetString(MessageSetting, "Lifted");
                stub.InvokeSubscriptionHandlers(MessageSetting);

                Assert.Equal(new[] { "Message" }, changed);
                Assert.Equal("Lifted", model.Message);
            }
        }

        [Fact]
        public void MissingSettingsGiveEmptyMessageAndDisposeUnsubscribes()
        {
            var stub = new SettingsProviderStub();
            var viewModel = new MainViewModel(new SettingsApi(stub));
            Assert.Equal("", viewModel.NetworkIsolation.Message);
            Assert.False(viewModel.NetworkIsolation.Enabled);
            Assert.Single(stub.GetSubscriptionHandlers(EnabledSetting));

            viewModel.Dispose();

            Assert.Empty(stub.GetSubscriptionHandlers(MessageSetting));
            Assert.Empty(stub.GetSubscriptionHandlers(EnabledSetting));
        }
    }
}

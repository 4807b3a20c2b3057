extern alias protection;
using System;
using JalviBex.Api;
using JalviBex.Api.Stub;
using protection::JalviBex.UI.Settings;
using protection::JalviBex.UI.Settings.ViewModel;
using Xunit;

namespace JalviBex.Tests.SettingsPlugins
{
    /// <summary>
    /// 009: the updates page model, its proxy address handling and package list.
    /// </summary>
    public class UpdatesTests
    {
        private const string UserProxy = "windows.guts2.user_proxy";

        private readonly SettingsProviderStub _stub = new SettingsProviderStub();
        private readonly SettingsApi _settings;

        public UpdatesTests()
        {
            _settings = new SettingsApi(_stub);
        }

        [Fact]
        public void UpdateSettingsReadTheStore()
        {
            _stub.SetJson("windows.guts2.packages",
                "[{\"status\":99,\"time_installed\":1,\"time_downloaded\":2,\"time_subscribed\":3,\"title\":\"t\"}]");
            _stub.SetInt32("windows.guts2.last_check_result", 4);
            using (var model = new UpdatesViewModel.UpdateSettingsModel(_settings))
            {
                // The network location API is absent here, so the proxy may be changed.
                Assert.True(model.AllowedToModifyProxyConfiguration);
                var package = Assert.Single(model.Packages);
                Assert.Equal(99u, package.Status);
                Assert.Equal(1L, package.TimeInstalled);
                Assert.Equal(2L, package.TimeDownloaded);
                Assert.Equal(3L, package.TimeSubscribed);
                Assert.Equal("t", package.Title);
                Assert.Equal(4u, model.LastCheckStatus);

                // No logged-in user here: the type is written, the user SID is not.
                model.ProxyType = "get_from_browser";
                Assert.Equal("get_from_browser", _stub.GetString("windows.guts2.proxy_type"));
                Assert.Throws<SettingNotFoundException>(() => _stub.GetString("windows.guts2.current_user_sid"));
            }
        }

        [Fact]
        public void ProxyPartsAreParsedAndWrittenBack()
        {
            _stub.SetString(UserProxy, "http://u:p@h:8080");
            using (var viewModel = new UpdatesViewModel(_settings))
            {
                Assert.Equal("http://h", viewModel.Host);
                Assert.Equal("8080", viewModel.Port);
                Assert.Equal("u", viewModel.UserName);
                Assert.True(viewModel.RequiresAuthentication);

                viewModel.Port = "3128";
                Assert.Equal("http://u:p@h:3128", _stub.GetString(UserProxy));

                viewModel.Port = "65536";
                Assert.Equal("3128", viewModel.Port);

                viewModel.Host = "bad host";
                Assert.Equal("http://u:p@h:3128", _stub.GetString(UserProxy));
            }
        }

        [Fact]
        public void PasswordBoxKeepsTheStoredPasswordUntilItsTextChanges()
        {
            _stub.SetString(UserProxy, "http://u:p@h:8080");
            using (var viewModel = new UpdatesViewModel(_settings))
            {
                // The box's empty text arrives when the page opens.
                viewModel.Password = "";
                Assert.Equal("http://u:p@h:8080", _stub.GetString(UserProxy));

                viewModel.Password = "q";
                Assert.Equal("http://u:q@h:8080", _stub.GetString(UserProxy));
                viewModel.Password = "";
                Assert.Equal("http://u@h:8080", _stub.GetString(UserProxy));
            }
        }

        [Fact]
        public void CheckNowLeavesTheButtonEnabledWithoutTheClientLibrary()
        {
            using (var viewModel = new UpdatesViewModel(_settings))
            {
                Assert.False(viewModel.IsAuaInitialized);
                Assert.True(viewModel.CheckNowEnabled);
                viewModel.CheckNow.Execute(null);
                Assert.True(viewModel.CheckNowEnabled);
            }
        }

        [Fact]
        public void ProxyAddressIsFormedEscapedAndParsedBack()
        {
            var password = SecureStringHelper.Encrypt("p@ss");
            Assert.Equal("us%3Aer:p%40ss@proxy.local:8080", ProxyAddressHelper.FormProxyAddress("proxy.local", "8080", "us:er", password));
            Assert.Equal("http://us%3Aer:p%40ss@proxy.local:8080", ProxyAddressHelper.FormProxyAddress("http://proxy.local", "8080", "us:er", password));
            Assert.Equal("", ProxyAddressHelper.FormProxyAddress("", "8080", "us:er", password));
            Assert.Equal("proxy.local:8080", ProxyAddressHelper.FormProxyAddress("proxy.local", "8080", "", password));

            Assert.True(ProxyAddressHelper.ParseProxyAddress("http://us%3Aer:p%40ss@proxy.local:8080",
                out string host, out string port, out string userName, out var parsedPassword));
            Assert.Equal("http://proxy.local", host);
            Assert.Equal("8080", port);
            Assert.Equal("us:er", userName);
            Assert.Equal("p@ss", SecureStringHelper.Decrypt(parsedPassword));
        }

        [Theory]
        [InlineData("")]
        [InlineData(null)]
        public void EmptyProxyAddressDoesNotParse(string address)
        {
            Assert.False(ProxyAddressHelper.ParseProxyAddress(address, out _, out _, out _, out _));
        }

        [Theory]
        [InlineData("", true)]
        [InlineData("10.0.0.1", true)]
        [InlineData("proxy.local", true)]
        [InlineData("bad host", false)]
        [InlineData("http://", false)]
        public void HostNameCheck(string host, bool correct)
        {
            Assert.Equal(correct, ProxyAddressHelper.IsHostNameCorrect(host));
        }

        [Fact]
        public void SecureStringRoundTrip()
        {
            Assert.Equal("s3cr3t", SecureStringHelper.Decrypt(SecureStringHelper.Encrypt("s3cr3t")));
            Assert.True(SecureStringHelper.IsNullOrEmpty(null));
            Assert.True(SecureStringHelper.IsNullOrEmpty(SecureStringHelper.Encrypt("")));
            Assert.False(SecureStringHelper.IsNullOrEmpty(SecureStringHelper.Encrypt("x")));
        }

        [Fact]
        public void NextScanIsUpdatingOnlyWithoutTime()
        {
            Assert.True(new ScanDateTimeParams { Time = 0 }.IsUpdating);
            Assert.False(new ScanDateTimeParams { Time = 1 }.IsUpdating);
        }
    }
}

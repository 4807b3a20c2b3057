extern alias support;
using System.Collections.Generic;
using JalviBex.Api;
using JalviBex.Api.Stub;
using JalviBex.OneClient;
using Microsoft.Win32;
using support::JalviBex.UI.Settings.ViewModel;
using Xunit;

namespace JalviBex.Tests.SettingsPlugins
{
    /// <summary>
    /// 010: the support page's settings model, log level JSON and product name.
    /// </summary>
    public class SupportTests
    {
        private const string LogLevelName = "windows.logging.level";

        private readonly SettingsProviderStub _stub = new SettingsProviderStub();
        private readonly SupportViewModel.SupportSettingsModel _model;

        public SupportTests()
        {
            _model = new SupportViewModel.SupportSettingsModel(new SettingsApi(_stub));
        }

        [Fact]
        public void LogLevelTravelsAsJsonText()
        {
            Assert.Equal(SupportViewModel.LogLevel.NotDefined, _model.LoggingLevel);

            _stub.SetJson(LogLevelName, "\"debug\"");
            Assert.Equal(SupportViewModel.LogLevel.Debug, _model.LoggingLevel);

            _model.LoggingLevel = SupportViewModel.LogLevel.Verbose;
            Assert.Equal("\"verbose\"", _stub.GetJson(LogLevelName));

            _stub.SetFlags(LogLevelName, SettingFlag.ReadOnly);
            Assert.Equal(SettingFlag.ReadOnly, _model.GetPropertyFlags(nameof(_model.LoggingLevel)));
        }

        [Fact]
        public void SubscriptionValuesHaveTheirDefaults()
        {
            Assert.Equal("", _model.CustomerIdentifier);
            _model.CustomerIdentifier = "x";
            Assert.Equal("x", _stub.GetString("status.windows.secl.customer_identifier"));

            Assert.Null(_model.ProductId);
            _stub.SetInt32("windows.secl.subscriptions.product_id", 7);
            Assert.Equal(7, _model.ProductId);
        }

        [Fact]
        public void ConsoleLoggingSwitchIsStoredAndRaised()
        {
            var raised = new List<string>();
            _model.PropertyChanged += (sender, args) => raised.Add(args.PropertyName);
            _model.IsWebview2LoggingEnabled = true;
            Assert.True(_stub.GetBool("windows.webview2.debug.enabled"));
            Assert.Contains(nameof(_model.IsWebview2LoggingEnabled), raised);
        }

        [Fact]
        public void ProtectionStateFollowsTheStatusSetting()
        {
            const string name = "status.windows.av.computer_security_protection_status";
            _stub.SetString(name, "AllSecurityDisabled");
            using (var status = new StatusSettingsModel(new SettingsApi(_stub)))
            {
                Assert.Equal("AllSecurityDisabled", status.ProtectionState);
                var raised = new List<string>();
                status.PropertyChanged += (sender, args) => raised.Add(args.PropertyName);
                _stub.InvokeSubscriptionHandlers(name);
                Assert.Equal(new[] { "ProtectionState" }, raised);
            }
        }
    }

    [Collection("Serial")]
    public class SupportRegistryTests
    {
        [Fact]
        public void ProductNameComesFromTheClientKey()
        {
            string path = Resolvers.RootRegistry + @"\OneClient";
            var hadRoot = Registry.LocalMachine.OpenSubKey(Resolvers.CompanyRegistry) != null;
            try
            {
                Registry.LocalMachine.DeleteSubKeyTree(path, false);
                Assert.Equal("", SupportViewModel.ProductName);

                using (var key = Registry.LocalMachine.CreateSubKey(path))
                {
                    key.SetValue("ProductName", "Test Product");
                }
                Assert.Equal("Test Product", SupportViewModel.ProductName);
            }
            finally
            {
                Registry.LocalMachine.DeleteSubKeyTree(hadRoot ? path : Resolvers.CompanyRegistry, false);
            }
        }
    }
}

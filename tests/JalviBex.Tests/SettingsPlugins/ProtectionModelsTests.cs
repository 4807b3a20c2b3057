extern alias protection;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using JalviBex.Api;
using JalviBex.Api.Stub;
using JalviBex.Settings.Model;
using protection::JalviBex.UI.Settings.ViewModel;
using Xunit;

namespace JalviBex.Tests.SettingsPlugins
{
    /// <summary>
    /// 009: the settings models behind the virus protection, scanning, internet and privacy pages.
    /// </summary>
    public class ProtectionModelsTests
    {
        private readonly SettingsProviderStub _stub = new SettingsProviderStub();
        private readonly SettingsApi _settings;

        public ProtectionModelsTests()
        {
            _settings = new SettingsApi(_stub);
        }

        private object Read(string name, object like)
        {
            // The typed getter is chosen from the runtime type of the expected value. Anything
            // that is neither bool nor long is read as a string.
            if (like is bool) return _stub.GetBool(name);
            if (like is long) return _stub.GetInt64(name);
            return _stub.GetString(name);
        }

        private void Write(string name, object value)
        {
            // Values that are neither bool nor long must be strings, or the cast throws.
            if (value is bool b) _stub.SetBool(name, b);
            else if (value is long l) _stub.SetInt64(name, l);
            else _stub.SetString(name, (string)value);
        }

        /// <summary>
        /// Subscribes at once and returns the live list, so later events show up in it.
        /// </summary>
        private static List<string> Raised(INotifyPropertyChanged model)
        {
            var raised = new List<string>();
            model.PropertyChanged += (sender, args) => raised.Add(args.PropertyName);
            return raised;
        }

        [Theory]
        [InlineData(typeof(GamingModeSettingsModel), "StartTimestamp", "status.windows.gaming_mode.start_timestamp", 1700000000L)]
        [InlineData(typeof(PerformanceModeSettingsModel), "Enabled", "windows.performance_mode.enabled", true)]
        [InlineData(typeof(ManualScanningSettingsModel), "ScanInsideArchives", "windows.manual_scanning.scan_inside_archives", true)]
        [InlineData(typeof(ManualScanningSettingsModel), "ScanOnlyKnownFileTypes", "windows.manual_scanning.scan_only_known_file_types", true)]
        [InlineData(typeof(RemovableDrivesSettingsModel), "NotifyMount", "windows.antivirus.removable_drives.notify_mount", true)]
        [InlineData(typeof(TamperSettingsModel), "Enabled", "windows.general_settings.tamper_protection.enabled", true)]
        [InlineData(typeof(StatusSettingsModel), "ProtectionState", "status.windows.av.computer_security_protection_status", "Expired")]
        public void ModelPropertyUsesItsFullSettingName(Type modelType, string property, string name, object value)
        {
            var model = (SettingsModel)Activator.CreateInstance(modelType, _settings);
            var info = modelType.GetProperty(property);
            // Writable properties are written through the model and checked in the store.
            // Read-only ones are seeded in the store and read through the model.
            if (info.CanWrite)
            {
                info.SetValue(model, value);
                Assert.Equal(value, Read(name, value));
            }
            else
            {
                Write(name, value);
            }
            Assert.Equal(value, info.GetValue(model));

            var raised = Raised(model);
            // The model registers exactly one handler for the name, and raising it names the
            // property.
            Assert.Equal(1, _stub.InvokeSubscriptionHandlers(name));
            Assert.Contains(property, raised);

            model.Dispose();
            // Dispose has to remove that handler.
            Assert.Empty(_stub.GetSubscriptionHandlers(name));
        }

        [Theory]
        [InlineData("windows.realtime_scanning.scanning_enabled", "ScanningEnabled", "CanDisableRealTimeScanningTemporarily")]
        [InlineData("windows.realtime_scanning.deepguard.deepguard_enabled", "DeepguardEnabled", "CanDisableDeepGuardTemporarily")]
        public void TemporaryTurnOffIsOfferedWhileOnAndNotLocked(string name, string property, string canDisable)
        {
            // Turning off temporarily is offered only while the switch is on and the setting is
            // not locked.
            var model = new VirusProtectionViewModel.AntiVirusSettingsModel(_settings);
            var canDisableInfo = typeof(VirusProtectionViewModel.AntiVirusSettingsModel).GetProperty(canDisable);
            _stub.SetBool(name, false);
            Assert.False((bool)canDisableInfo.GetValue(model));

            _stub.SetBool(name, true);
            Assert.True((bool)canDisableInfo.GetValue(model));

            var raised = Raised(model);
            _stub.InvokeSubscriptionHandlers(name);
            // The switch property is raised first, then its can-disable property.
            Assert.Equal(new[] { property, canDisable }, raised);

            // These flags lock the setting, which withdraws the offer even while the switch is on.
            _stub.SetFlags(name, SettingFlag.ReadOnly | SettingFlag.CanModify);
            Assert.False((bool)canDisableInfo.GetValue(model));
        }

        [Theory]
        [InlineData("BrowsingProtectionEnabled", "windows.browsing_protection.enabled")]
        [InlineData("BlockSuspicious", "windows.browsing_protection.block_suspicious_websites")]
        [InlineData("BlockIllegal", "windows.browsing_protection.block_illegal_websites")]
        [InlineData("ShowLinkReputations", "windows.browsing_protection.show_link_reputations_on_search_results")]
        [InlineData("BankingProtectionEnabled", "windows.browsing_protection.banking_protection.enabled")]
        [InlineData("BankingProtectionAllowAll", "windows.browsing_protection.banking_protection.allow_all_internet_connections")]
        [InlineData("BankingProtectionClearClipboard", "windows.browsing_protection.banking_protection.clear_clipboard_after_banking_session")]
        [InlineData("BankingProtectionBlockTools", "windows.browsing_protection.banking_protection.block_tools")]
        [InlineData("BankingProtectionBlockRemoteAccess", "windows.browsing_protection.banking_protection.block_remote_access")]
        [InlineData("ProductImprovement", "windows.datapipeline.consent.product_improvement")]
        [InlineData("UpstreamEnabled", "windows.orsp.metadata_upstream.enabled")]
        public void InternetAndPrivacySwitchesWriteTheirSettings(string property, string name)
        {
            // Browsing protection names belong to the internet page model. All other names belong
            // to the privacy model.
            object model = name.StartsWith("windows.browsing_protection", StringComparison.Ordinal)
                ? (object)new InternetProtectionViewModel(_settings).BrowsingProtectionSettings
                : new PrivacyViewModel(_settings).PrivacySettings;
            var info = model.GetType().GetProperty(property);

            info.SetValue(model, true);
            Assert.True(_stub.GetBool(name));
            // The getter reads the store, so a direct store write shows up without a notification.
            _stub.SetBool(name, false);
            Assert.False((bool)info.GetValue(model));

            var raised = Raised((INotifyPropertyChanged)model);
            _stub.InvokeSubscriptionHandlers(name);
            Assert.Contains(property, raised);
        }
    }
}

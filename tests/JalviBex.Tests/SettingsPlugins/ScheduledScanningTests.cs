extern alias protection;
using System.Collections.Generic;
using JalviBex.Api;
using JalviBex.Api.Stub;
using protection::JalviBex.UI.Settings.ViewModel;
using Xunit;

namespace JalviBex.Tests.SettingsPlugins
{
    /// <summary>
    /// 009: the scheduled scan model and the schedule flags of the scanning page.
    /// </summary>
    public class ScheduledScanningTests
    {
        private const string Prefix = "windows.scheduled_scanning.";
        private const string Weekly = Prefix + "scan_frequency.weekly_frequency";
        private const string NextScan = "status.windows.scheduled_scanning.next_scan.timestamp";
        private static readonly string[] Days = { "monday", "tuesday", "wednesday", "thursday", "friday", "saturday", "sunday" };

        private readonly SettingsProviderStub _stub = new SettingsProviderStub();
        private readonly SettingsApi _settings;

        public ScheduledScanningTests()
        {
            _settings = new SettingsApi(_stub);
            foreach (var day in Days)
            {
                _stub.SetBool(Weekly + "." + day, false);
            }
            _stub.SetString(Prefix + "scan_frequency.frequency", "daily");
            _stub.SetString(Prefix + "start_scanning.start", "time");
            _stub.SetInt32(Prefix + "start_scanning.start_time.hours", 10);
            _stub.SetInt32(Prefix + "start_scanning.start_time.minutes", 0);
            _stub.SetInt64(NextScan, 123L);
        }

        [Fact]
        public void WeekdayIndexMapsTheDayFlags()
        {
            var model = new ScheduledScanningSettingsModel(_settings);
            Assert.Equal(-1, model.SelectedWeekdayIndex);

            _stub.SetBool(Weekly + ".tuesday", true);
            _stub.SetBool(Weekly + ".friday", true);
            Assert.Equal(1, model.SelectedWeekdayIndex);

            model.SelectedWeekdayIndex = 3;
            for (int i = 0; i < Days.Length; i++)
            {
                Assert.Equal(i == 3, _stub.GetBool(Weekly + "." + Days[i]));
            }
            Assert.True(model.NextScheduledScanTime.IsUpdating);
        }

        [Fact]
        public void NextScanTimeIsReadAsInt64AndResetByScheduleChanges()
        {
            var model = new ScheduledScanningSettingsModel(_settings);
            Assert.Equal(123L, model.NextScheduledScanTime.Time);

            // Writing a value equal to the stored one does not reset the shown time.
            model.StartMode = "time";
            model.StartTimeHours = 10;
            Assert.Equal(123L, model.NextScheduledScanTime.Time);

            model.StartMode = "after_idle";
            Assert.True(model.NextScheduledScanTime.StartAfterIdle);
            Assert.True(model.NextScheduledScanTime.IsUpdating);

            var raised = new List<string>();
            model.PropertyChanged += (sender, args) => raised.Add(args.PropertyName);
            _stub.SetInt64(NextScan, 456L);
            _stub.InvokeSubscriptionHandlers(NextScan);
            Assert.Contains("NextScheduledScanTime", raised);
            Assert.Equal(456L, model.NextScheduledScanTime.Time);

            model.ScanFrequency = "weekly";
            Assert.Equal("weekly", _stub.GetString(Prefix + "scan_frequency.frequency"));
            Assert.True(model.NextScheduledScanTime.IsUpdating);
        }

        [Theory]
        [InlineData(Weekly, "SelectedWeekdayIndex")]
        [InlineData(Prefix + "enabled", "Enabled")]
        public void StoreChangesRaiseTheProperty(string name, string property)
        {
            _stub.SetBool(Prefix + "enabled", true);
            var model = new ScheduledScanningSettingsModel(_settings);
            var raised = new List<string>();
            model.PropertyChanged += (sender, args) => raised.Add(args.PropertyName);
            _stub.InvokeSubscriptionHandlers(name);
            Assert.Contains(property, raised);
        }

        [Fact]
        public void ScheduleIsReadOnlyWhenAnyKeyIsEnforced()
        {
            using (var viewModel = new ScanningSettingsViewModel(_settings, _settings))
            {
                // All eleven schedule keys are stored, so all are modifiable.
                Assert.False(viewModel.ScheduledScanningSettingsReadonly);

                _stub.SetFlags(Weekly + ".monday", SettingFlag.ReadOnly | SettingFlag.Resettable);
                Assert.True(viewModel.ScheduledScanningSettingsReadonly);

                _stub.SetFlags(Weekly + ".sunday", SettingFlag.ReadOnly);
                Assert.True(viewModel.ScheduledScanningSettingsReadonly);
            }

            // A key without flags is logged and counts as not read-only.
            var empty = new SettingsProviderStub();
            using (var viewModel = new ScanningSettingsViewModel(new SettingsApi(empty), new SettingsApi(empty)))
            {
                Assert.False(viewModel.ScheduledScanningSettingsReadonly);
            }
        }

        [Theory]
        [InlineData("weekly", SettingFlag.CanModify, true, true)]
        [InlineData("daily", SettingFlag.CanModify, false, false)]
        [InlineData("weekly", SettingFlag.ReadOnly | SettingFlag.CanModify, false, true)]
        [InlineData("four_weekly", SettingFlag.None, false, true)]
        public void DayPickerFollowsFrequencyAndItsFlags(string frequency, SettingFlag flags, bool enabled, bool visible)
        {
            _stub.SetString(Prefix + "scan_frequency.frequency", frequency);
            _stub.SetFlags(Prefix + "scan_frequency.frequency", flags);
            using (var viewModel = new ScanningSettingsViewModel(_settings, _settings))
            {
                Assert.Equal(enabled, viewModel.IsSelectedDayComboBoxEnabled);
                Assert.Equal(visible, viewModel.IsSelectedDayComboBoxVisible);
            }
        }

        [Fact]
        public void DisposeReleasesEverySectionSubscription()
        {
            var viewModel = new ScanningSettingsViewModel(_settings, _settings);
            Assert.NotEmpty(_stub.GetSubscriptionHandlers(NextScan));
            viewModel.Dispose();
            foreach (var name in new[] { NextScan, Weekly, Prefix + "enabled", "windows.performance_mode.enabled",
                "status.windows.gaming_mode.start_timestamp", "windows.manual_scanning.scan_inside_archives",
                "windows.antivirus.removable_drives.notify_mount", "status.windows.av.computer_security_protection_status" })
            {
                Assert.Empty(_stub.GetSubscriptionHandlers(name));
            }
        }
    }
}

using System;
using System.Linq;
using JalviBex.Api;
using JalviBex.Api.Stub;
using JalviBex.UI.Main.Corporate.ViewModel;
using JalviBex.UI.Main.Corporate.ViewModel.Status;
using Xunit;
using CorporateTools = JalviBex.UI.Main.Corporate.ViewModel.Tools;

namespace JalviBex.Tests.EmailMainCorporate
{
    /// <summary>037: product status and licence-expiry rules, wire strings, unsubscribe, over the settings stub.</summary>
    public class MainCorporateTests
    {
        private const string Nagging = "windows.secl.subscriptions.disable_nagging";
        private const string RemindPeriod = "windows.secl.subscriptions.remind_period";
        private const string Expiration = "status.windows.secl.subscription.expiration";

        private readonly SettingsProviderStub _stub = new SettingsProviderStub();
        private readonly SettingsApi _settings;

        public MainCorporateTests()
        {
            _settings = new SettingsApi(_stub);
        }

        /// <summary>
        /// Unix seconds, the same unit the expiration setting is stored in.
        /// </summary>
        private static long Now => DateTimeOffset.UtcNow.ToUnixTimeSeconds();

        [Theory]
        [InlineData(null, null)]
        [InlineData("\"DisabledOAS\"", ProductStatus.RealTimeScanningDisabled)]
        [InlineData("\"NoSuchStatus\"", null)]
        public void ProductStatusIsParsedOrNull(string json, ProductStatus? expected)
        {
            // A null row leaves the key unset. Both the unset key and an unknown status string
            // give null rather than an exception.
            if (json != null)
                _stub.SetJson(CorporateTools.StatusSettingName, json);

            Assert.Equal(expected, CorporateTools.GetProductStatus(_settings));
        }

        /// <summary>
        /// Only an explicit false for disable_nagging allows a reminder; the unset row gives false.
        /// With a 7-day window, 3 days left is expiring, while 8 days left, an expiry 1 day ago, or
        /// a zero window are not.
        /// </summary>
        [Theory]
        [InlineData(null, 3, 7, false)]
        [InlineData(false, 3, 7, true)]
        [InlineData(false, 8, 7, false)]
        [InlineData(false, -1, 7, false)]
        [InlineData(false, 3, 0, false)]
        public void ProductIsExpiringInsideTheReminderWindow(bool? disableNagging, int expiresInDays, long remindDays, bool expected)
        {
            if (disableNagging.HasValue)
                _stub.SetBool(Nagging, disableNagging.Value);
            // The expiry is computed from the current time, so the rows stay valid whenever the
            // test runs.
            _stub.SetInt64(Expiration, Now + (long)TimeSpan.FromDays(expiresInDays).TotalSeconds);
            _stub.SetInt64(RemindPeriod, remindDays);

            Assert.Equal(expected, CorporateTools.IsProductExpiring(_settings));
        }

        [Fact]
        public void SecondsUntilExpiry()
        {
            // Null settings give 0 seconds.
            Assert.Equal(0, CorporateTools.GetSecondsUntilSubscriptionIsExpired(null));
            _stub.SetInt64(Expiration, Now + 100);
            // 98 to 100 leaves room for a second or two to pass between writing and reading.
            Assert.InRange(CorporateTools.GetSecondsUntilSubscriptionIsExpired(_settings), 98, 100);
        }

        private void AssertWireStrings<T>(params string[] wire)
        {
            var members = Enum.GetValues(typeof(T)).Cast<T>().ToArray();
            // This count check fails when an enum member is added without a matching wire string.
            Assert.Equal(wire.Length, members.Length);
            for (int i = 0; i < wire.Length; i++)
            {
                // Enum.GetValues returns members in order of their underlying values, so the wire
                // strings must be listed in that order.
                _settings.SetValue("t.enum", members[i]);
                // Values are stored as quoted JSON strings, for example "\"OK\"", and read back to
                // the same member.
                Assert.Equal("\"" + wire[i] + "\"", _stub.GetJson("t.enum"));
                Assert.Equal(members[i], _settings.GetValue<T>("t.enum"));
            }
        }

        [Fact]
        public void EnumsUseTheirWireStrings()
        {
            AssertWireStrings<ProductStatus>("OK", "Expired", "ExpiredAndDisabled", "DisabledOAS", "DisabledFW", "Updating",
                "UpdatesOld", "UpdatesVeryOld", "Malfunction", "MalfunctionOSA", "AllSecurityDisabled", "DisabledBRP",
                "ProtectionTurningOn", "ProtectionTurningOff");
            AssertWireStrings<UnloadStatus>("On", "Off", "TurningOn", "TurningOff");
            // Casing differs by enum: the status enums above use PascalCase, while these use lower
            // snake case.
            AssertWireStrings<RdrProductStatus>("ok", "isolated_from_network", "sensor_disconnected", "expired", "unknown");
            AssertWireStrings<RadarProductStatus>("unknown", "ok", "not_scanned", "scanning", "error", "disabled");
            AssertWireStrings<RadarProductDetailedStatus>("unknown", "ok", "collecting", "checking", "sending",
                "error_updates", "error_software", "error_timeout", "error_other", "error_sending", "error_serializing",
                "error_no_data", "error_enabling", "error_dotnet", "error_exit_code", "subscription_expired", "disabled");
        }

        [Fact]
        public void LocalTasksAndRadarNames()
        {
            // The nested "task.name" in the JSON maps to TaskInfo.Name.
            _stub.SetJson(RadarCosmosNames.LocalTasks, "[{\"task\":{\"name\":\"vulnerability_scan\"}}]");

            var tasks = _settings.GetValue<LocalTask[]>(RadarCosmosNames.LocalTasks);

            Assert.Equal(RadarCosmosNames.RadarTaskValue, tasks.Single().TaskInfo.Name);
            Assert.Equal("status.common.radar.main_status", RadarCosmosNames.MainStatus);
            Assert.Equal("status.common.radar.detailed_status", RadarCosmosNames.DetailedStatus);
            Assert.Equal("common.radar.activated", RadarCosmosNames.ActivatedSetting);
            Assert.Equal("common.radar.enabled", RadarCosmosNames.EnabledSetting);
        }

        [Fact]
        public void UnsubscribeIgnoresOnlyConnectionErrors()
        {
            var id = SubscriptionId.NewId();

            // Unreachable storage and a missing setting are swallowed; any other exception
            // propagates to the caller.
            new ThrowingSettings(new SettingStorageUnreachableException("s")).UnsubscribeIgnoreConnectionErrors(id);
            new ThrowingSettings(new SettingNotFoundException("s")).UnsubscribeIgnoreConnectionErrors(id);
            Assert.Throws<InvalidOperationException>(
                () => new ThrowingSettings(new InvalidOperationException()).UnsubscribeIgnoreConnectionErrors(id));
        }

        /// <summary>
        /// Every member except Unsubscribe throws, so the test fails loudly if the extension
        /// touches anything else.
        /// </summary>
        private sealed class ThrowingSettings : ISettings
        {
            private readonly Exception _error;
            public ThrowingSettings(Exception error) { _error = error; }
            public T GetValue<T>(string settingName) => throw new NotSupportedException();
            public T GetValue<T>(string settingName, T defaultValue) => throw new NotSupportedException();
            public void SetValue<T>(string settingName, T value) => throw new NotSupportedException();
            public SubscriptionId Subscribe(string settingName, SettingChangedHandler handler) => throw new NotSupportedException();
            public void Unsubscribe(SubscriptionId id) => throw _error;
            public SettingFlag GetFlags(string settingName) => throw new NotSupportedException();
            public SettingFlag GetFlags(string settingName, SettingFlag defaultValue) => throw new NotSupportedException();
        }
    }
}

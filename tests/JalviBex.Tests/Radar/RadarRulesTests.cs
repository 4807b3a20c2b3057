using System;
using System.Collections.Generic;
using System.Reflection;
using JalviBex.Api;
using JalviBex.Api.Stub;
using JalviBex.RadarTools.Entities;
using JalviBex.RadarTools.Utilities;
using Microsoft.Win32;
using Radar.SystemCollector.Entities;
using Radar.SystemCollector.SSNG.Entities;
using Xunit;

namespace JalviBex.Tests.Radar
{
    public class RadarPortFilterTests
    {
        [Fact]
        public void ObservedPortsSkipLoopbackAndUnlistedPortsAndAreOrderedOnce()
        {
            PortsInfo At(string ip, params LimitedPortInfo[] ports) =>
                new PortsInfo { IpAddress = ip, PortsBound = new List<LimitedPortInfo>(ports) };

            var observed = new[]
            {
                At("127.0.0.1", new LimitedPortInfo(21)),
                At("::1", new LimitedPortInfo(23)),
                At("0.0.0.0", new LimitedPortInfo(53, TransportProtocol.Udp), new LimitedPortInfo(443), new LimitedPortInfo(12345)),
                At("::", new LimitedPortInfo(80), new LimitedPortInfo(443), new LimitedPortInfo(17, TransportProtocol.Udp))
            }.GetObservedPorts();

            Assert.Equal(new[]
            {
                new LimitedPortInfo(80), new LimitedPortInfo(443),
                new LimitedPortInfo(17, TransportProtocol.Udp), new LimitedPortInfo(53, TransportProtocol.Udp)
            }, observed);
        }
    }

    /// <summary>
    /// The eligibility rules behind the subscription check, on CosmosApiUtility with the in-memory settings
    /// provider put in place of the store by reflection. The subscription setting is never set.
    /// </summary>
    public class RadarEligibilityTests : IDisposable
    {
        private const string Tasks = "windows.advanced_scheduler.local_tasks";
        private const string NextRun = "local.windows.advanced_scheduler.tasks.next_execution_time.vulnerability_scan_scheduled";
        private static readonly FieldInfo Instance = typeof(CosmosApiUtility).GetField("_instance", BindingFlags.NonPublic | BindingFlags.Static);
        private readonly SettingsProviderStub _store = new SettingsProviderStub();
        private readonly CosmosApiUtility _cosmos;

        public RadarEligibilityTests()
        {
            // The constructor is non-public. The new instance gets a SettingsApi over the
            // in-memory store and is then installed as the singleton that TryGetInstance returns.
            var utility = Activator.CreateInstance(typeof(CosmosApiUtility), true);
            typeof(CosmosApiUtility).GetField("_settings", BindingFlags.NonPublic | BindingFlags.Instance)
                .SetValue(utility, new SettingsApi(_store));
            Instance.SetValue(null, utility);
            Assert.True(CosmosApiUtility.TryGetInstance(out _cosmos));
        }

        public void Dispose()
        {
            // Clearing the singleton keeps this store from reaching later tests.
            Instance.SetValue(null, null);
        }

        [Theory]
        [InlineData("\"ok\"", true)]
        [InlineData("\"disabled\"", false)]
        public void ModuleIsEnabledUnlessItsStatusIsDisabled(string mainStatus, bool expected)
        {
            _store.SetBool("common.radar.enabled", true);
            _store.SetJson("status.common.radar.main_status", mainStatus);

            Assert.Equal(expected, _cosmos.IsModuleEnabled);
        }

        /// <summary>
        /// The rows cover five cases: all conditions met, second task inactive, next run in the
        /// past, no task list, and scheduler not activated. Only the first passes.
        /// </summary>
        [Theory]
        [InlineData(true, true, true, 3600, true)]
        [InlineData(true, false, true, 3600, false)]
        [InlineData(true, true, true, -1, false)]
        [InlineData(true, true, false, 3600, false)]
        [InlineData(false, true, true, 3600, false)]
        public void SchedulerNeedsBothActiveTasksAndAFutureRun(bool activated, bool secondActive, bool withTasks, int secondsAhead, bool expected)
        {
            _store.SetBool("windows.advanced_scheduler.enabled", true);
            _store.SetBool("windows.advanced_scheduler.activated", activated);
            if (withTasks)
                _store.SetJson(Tasks, "[{\"id\":\"vulnerability_scan_scheduled\",\"active\":true}," +
                    "{\"id\":\"vulnerability_scan_on_software_changed\",\"active\":" + (secondActive ? "true" : "false") + "}]");
            // A non-positive offset stores 1, one second after the Unix epoch, so the next run
            // lies in the past. Otherwise the value is now plus the offset, for example now plus
            // 3600 seconds.
            _store.SetInt32(NextRun, secondsAhead > 0 ? (int) DateTimeOffset.UtcNow.ToUnixTimeSeconds() + secondsAhead : 1);

            Assert.Equal(expected, _cosmos.IsSchedulerSetProperly());
        }

        [Fact]
        public void StatusesAreStoredAsTheirWireStrings()
        {
            // The enum value is written as a JSON string, not a number.
            _cosmos.SetDetailedStatus(RadarProductDetailedStatus.ErrorSending);

            Assert.Equal("\"error_sending\"", _store.GetJson("status.common.radar.detailed_status"));
            // The subscription setting is never set here, so it is never valid.
            Assert.False(_cosmos.IsSubscriptionValid());
        }
    }

    [Collection("Serial")]
    public class RadarDebugInfoTests
    {
        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void UsageStatusIsWrittenOnlyWhenRadarDebugIsOn(bool enabled)
        {
            using (var hklm = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32))
            {
                // Whether the debug key existed decides how much the cleanup removes.
                bool existed;
                using (var debug = hklm.OpenSubKey(@"SOFTWARE\JalviBex_Debug"))
                    existed = debug != null;
                try
                {
                    if (enabled)
                        using (var key = hklm.CreateSubKey(@"SOFTWARE\JalviBex_Debug\OneClient"))
                            key.SetValue("RadarDebug", 1);

                    new DebugInfoWriter().WriteUsageStatus("open");

                    using (var radar = hklm.OpenSubKey(@"SOFTWARE\JalviBex_Debug\Radar"))
                        Assert.Equal(enabled ? "open" : null, radar?.GetValue("LastUsageStatus"));
                }
                finally
                {
                    // A key made by the test is removed whole. An existing one loses only the
                    // Radar subkey and the RadarDebug value.
                    if (!existed)
                        hklm.DeleteSubKeyTree(@"SOFTWARE\JalviBex_Debug", false);
                    else
                    {
                        hklm.DeleteSubKeyTree(@"SOFTWARE\JalviBex_Debug\Radar", false);
                        using (var key = hklm.OpenSubKey(@"SOFTWARE\JalviBex_Debug\OneClient", true))
                            key?.DeleteValue("RadarDebug", false);
                    }
                }
            }
        }
    }
}

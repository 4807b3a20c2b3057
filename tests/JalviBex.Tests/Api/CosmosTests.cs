using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Principal;
using JalviBex.Api;
using Xunit;

namespace JalviBex.Tests.Api
{
    /// <summary>
    /// CosmosApi and DatapipelineApi against the native stand-in, each test in its own data folder.
    /// </summary>
    [Collection("Serial")]
    public class CosmosTests : StubDataTests
    {
        [Fact]
        public void TypedValuesRoundTrip()
        {
            using (var cosmos = new CosmosApi(CosmosScope.System, "tests"))
            {
                cosmos.SetBool("t.bool", true);
                cosmos.SetInt32("t.int", -5);
                cosmos.SetInt64("t.long", 1L << 40);
                cosmos.SetDouble("t.double", 0.1);
                cosmos.SetString("t.string", "é ü");
                cosmos.SetValue("t.list", new List<string> { "a", "b" });

                Assert.True(cosmos.GetBool("t.bool"));
                Assert.Equal(-5, cosmos.GetInt32("t.int"));
                Assert.Equal(1L << 40, cosmos.GetInt64("t.long"));
                // 0.1 must come back exactly, not merely close to it.
                Assert.Equal(0.1, cosmos.GetDouble("t.double"));
                Assert.Equal("é ü", cosmos.GetString("t.string"));
                Assert.Equal(new List<string> { "a", "b" }, cosmos.GetValue<List<string>>("t.list"));
                // The system scope keeps one file per setting under the "system" folder of the
                // data root.
                Assert.True(File.Exists(Path.Combine(_root, "system", "t.int")));
            }
        }

        [Fact]
        public void StoreCodesBecomeSettingExceptions()
        {
            using (var cosmos = new CosmosApi(CosmosScope.CurrentUser, "tests"))
            {
                Assert.Throws<SettingNotFoundException>(() => cosmos.GetInt32("t.missing"));
                // The overload that takes a default returns that default for a missing setting
                // instead of throwing.
                Assert.Equal(8, cosmos.GetValue("t.missing", 8));
                Assert.Throws<SettingNotFoundException>(() => cosmos.GetConstraints("t.missing"));

                cosmos.SetString("t.text", "abc");
                Assert.Throws<SettingTypeException>(() => cosmos.GetInt32("t.text"));
                Assert.Equal(CosmosConstraint.None, cosmos.GetConstraints("t.text"));
                Assert.Equal(SettingFlag.CanModify, cosmos.GetFlags("t.text"));

                cosmos.ResetToDefault("t.text");
                // A second reset must not throw. After a reset the setting reads as missing again.
                cosmos.ResetToDefault("t.text");
                Assert.Throws<SettingNotFoundException>(() => cosmos.GetString("t.text"));
            }
        }

        [Fact]
        public void UnreachableStoreFailsToOpen()
        {
            // An empty data variable makes the store unreachable, so the failure happens in the
            // constructor, not on first use.
            Environment.SetEnvironmentVariable(DataVariable, "");
            var e = Assert.Throws<CosmosException>(() => new CosmosApi(CosmosScope.System, "tests"));
            Assert.Equal(CosmosErrorCode.ServerUnreachable, e.ErrorCode);
        }

        [Fact]
        public void UserScopeBySidIsListed()
        {
            const string sid = "S-1-5-21-1-2-3-1001";
            using (var user = new CosmosApi(new CosmosScope(new SecurityIdentifier(sid)), "tests"))
            using (var system = new CosmosApi(CosmosScope.System, "tests"))
            {
                user.SetInt32("t.quota", 60);
                // Only the user created by SID is listed, and the system scope does not see that
                // user's value.
                Assert.Equal(new List<string> { sid }, system.ListUsers());
                Assert.Throws<SettingNotFoundException>(() => system.GetInt32("t.quota"));
            }
        }

        [Fact]
        public void SubscriptionCallsHandlerUntilUnsubscribed()
        {
            using (var cosmos = new CosmosApi(CosmosScope.System, "tests"))
            {
                var changed = new List<string>();
                SubscriptionId id = cosmos.Subscribe("t.watched", changed.Add);
                cosmos.SetInt32("t.watched", 1);
                cosmos.Unsubscribe(id);
                // This write comes after Unsubscribe, so exactly one change is recorded.
                cosmos.SetInt32("t.watched", 2);

                Assert.Equal(new List<string> { "t.watched" }, changed);
            }
        }

        [Fact]
        public void CachingApiWritesThroughCosmos()
        {
            using (var cosmos = new CosmosApi(CosmosScope.System, "tests"))
            {
                var caching = new CachingSettingsApi(cosmos, true);
                caching.SetValue("t.cached", 12L);
                Assert.Equal(12L, caching.GetValue<long>("t.cached"));
                Assert.Equal(12L, cosmos.GetInt64("t.cached"));
            }
        }

        [Fact]
        public void TelemetryIsSent()
        {
            using (var api = new DatapipelineApi())
            {
                Assert.Equal(DatapipelineErrorCode.SUCCESSFUL, api.Telemetry("t", "t-v1", "{}"));
                Assert.Equal(DatapipelineErrorCode.SUCCESSFUL, api.UserInteractionClick("view", "button", "ctx"));
                Assert.Equal(DatapipelineErrorCode.SUCCESSFUL, api.ApplicationAction("action", null,
                    new DatapipelineErrorData { category = DatapipelineErrorCategory.API, code = "5", reason = "r" }, api.IGNORE_CONSENT));
            }

            string log = File.ReadAllText(Path.Combine(_root, "telemetry.log"));
            // Each telemetry record is written as name, version and payload separated by tabs.
            Assert.Contains("t\tt-v1\t{}", log);
            // The error data is written as JSON.
            Assert.Contains("\"code\":\"5\",\"reason\":\"r\"", log);
        }

        [Fact]
        public void TelemetryFailureIsReported()
        {
            Environment.SetEnvironmentVariable(DataVariable, "");
            using (var api = new DatapipelineApi())
            {
                Assert.NotEqual(DatapipelineErrorCode.SUCCESSFUL, api.Telemetry("t", "t-v1", "{}"));
            }
        }
    }
}

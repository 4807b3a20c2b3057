/*
 * Tests how the software updater UI builds its to-install and installations lists from settings.
 * SwupEnv stacks a SettingsProviderStub under SettingsApi and CachingSettingsApi. The cached view
 * feeds the misc and proxy settings and UpdateListLoader, and an UpdateListRefresher pairs the
 * loader with FakeOs and a CanExecuteInfoProvider over FakeResources. Tests write JSON arrays or
 * history objects into the stub and set plain values through the uncached SettingsApi. They then
 * refresh an ObservableCollection and check which items appear, in what order, and with which
 * status and install permission.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using JalviBex.Api;
using JalviBex.Api.Stub;
using JalviBex.SwupUI;
using JalviBex.SwupUI.Helpers;
using JalviBex.SwupUI.Model;
using Xunit;

namespace JalviBex.Tests.Swup
{
    internal sealed class FakeOs : IOperatingSystemServices
    {
        /// <summary>
        /// Tests set this to false to make every item uninstallable.
        /// </summary>
        public bool IsAdministrator { get; set; } = true;

        /// <summary>
        /// Reboot requests are ignored; no test checks them.
        /// </summary>
        public void RequestReboot()
        {
        }
    }

    internal sealed class FakeResources : IResourceLoader
    {
        /// <summary>
        /// These are only the two strings the non-admin reason needs; the provider joins them with
        /// a space into "Unavailable: no admin".
        /// </summary>
        public readonly Dictionary<string, string> Strings = new Dictionary<string, string>
        {
            ["SwupUI.UnavailableOperation"] = "Unavailable:",
            ["SwupUI.UnavailabilityReason_NoAdminRights"] = "no admin",
        };

        /// <summary>
        /// An unknown id returns false, leaving any fallback to the provider.
        /// </summary>
        public bool TryLoadString(string resourceId, out string result) => Strings.TryGetValue(resourceId, out result);
    }

    /// <summary>The settings, loader and refreshers joined as MainWindow.ConstructViewModel joins them.</summary>
    internal sealed class SwupEnv
    {
        /// <summary>
        /// The last scan time, set to 1000 below; history times are compared against it.
        /// </summary>
        public const string LastScan = "status.windows.software_updater.scanning.last_scanning.timestamp";
        public const string Missing = "status.windows.software_updater.scanning.last_scanning.missing_updates";
        /// <summary>
        /// Installation history is stored as a JSON object of records, not as an array.
        /// </summary>
        public const string HistoryKey = "status.windows.software_updater.installation.log.records";
        /// <summary>
        /// The install queue; its items carry a requested or an executing status.
        /// </summary>
        public const string Queue = "windows.software_updater.current_status.patches_to_install";
        public const string RestartNeeded = "status.windows.software_updater.installation.last_installation.restart_computer_needed";
        public const string AllowWork = "windows.software_updater.installation.reboot.allow_to_work_when_reboot_requested";
        public const string CurrentOperation = "windows.software_updater.current_status.current_operation";
        public const string UseProxy = "windows.software_updater.communication.use_pm_proxy";
        public const string ProxyUrl = "windows.software_updater.communication.pm_proxy_url";

        /// <summary>
        /// The raw store that tests write JSON into directly, bypassing the typed API.
        /// </summary>
        public readonly SettingsProviderStub Stub = new SettingsProviderStub();
        public readonly SettingsApi Api;
        public readonly SwupMiscSettings Misc;
        public readonly SwupPmProxySettings Proxy;
        public readonly UpdateListLoader Loader;
        public readonly FakeOs Os = new FakeOs();
        public readonly CanExecuteInfoProvider Provider = new CanExecuteInfoProvider(new FakeResources());

        public SwupEnv()
        {
            Api = new SettingsApi(Stub);
            // The settings objects and the loader read through this caching layer, while tests
            // write through Api; values set with Api.SetValue after construction still show up on
            // the next refresh.
            var caching = new CachingSettingsApi(Api, true);
            Misc = new SwupMiscSettings(caching);
            Proxy = new SwupPmProxySettings(caching);
            Loader = new UpdateListLoader(caching, new LastScanningTimeProvider(Misc));
            // These are defaults every refresh needs: scan time 1000, no reboot pending and no
            // proxy.
            Api.SetValue(LastScan, 1000L);
            Api.SetValue(RestartNeeded, false);
            Api.SetValue(AllowWork, false);
            Api.SetValue(UseProxy, "never");
            Api.SetValue(ProxyUrl, "");
        }

        public static string Item(string id, int category = 1, string status = null, string code = null, long time = 0, string method = null)
        {
            var parts = new List<string> { $"\"update_id\":\"{id}\"", $"\"category\":{category}", $"\"installation_time\":{time}" };
            // A status object is written when either status or code is given; with only a code,
            // status defaults to installation_failed, so Item("B", code: "5") is a failed item
            // with code 5.
            if (status != null || code != null)
            {
                parts.Add($"\"status\":{{\"value\":\"{status ?? "installation_failed"}\",\"code\":\"{code ?? ""}\"}}");
            }
            if (method != null)
            {
                parts.Add($"\"download_information\":{{\"method\":\"{method}\"}}");
            }
            return "{" + string.Join(",", parts) + "}";
        }

        /// <summary>
        /// Replaces the whole array at the key; for example, List(Missing, Item("A")) writes
        /// [{"update_id":"A",...}].
        /// </summary>
        public void List(string key, params string[] items) => Stub.SetJson(key, "[" + string.Join(",", items) + "]");

        /// <summary>
        /// Records are keyed by position, so two items become {"r0":...,"r1":...}.
        /// </summary>
        public void History(params string[] items) =>
            Stub.SetJson(HistoryKey, "{" + string.Join(",", items.Select((item, i) => $"\"r{i}\":{item}")) + "}");

        /// <summary>
        /// The cast gives the conditional a delegate type, since two lambdas alone have none.
        /// </summary>
        public UpdateListRefresher Refresher(bool installations) => new UpdateListRefresher(
            installations
                ? (Func<IReadOnlyCollection<UpdateItem>>)(() => Loader.LoadUpdateInstallations())
                : () => Loader.LoadUpdatesToInstall(),
            Misc, Proxy, Os, Provider);

        public ObservableCollection<UpdateItem> Show(bool installations)
        {
            var list = new ObservableCollection<UpdateItem>();
            // Builds a fresh list from one refresh, so each call reflects the settings as they are
            // now.
            Refresher(installations).Refresh(list, "");
            return list;
        }
    }

    public class UpdateListTests
    {
        private readonly SwupEnv _env = new SwupEnv();

        [Fact]
        public void ToInstallListDropsServicePacksQueuedAndSinceScanDoneUpdates()
        {
            // B has category 0 and is dropped.
            _env.List(SwupEnv.Missing, SwupEnv.Item("A"), SwupEnv.Item("B", category: 0), SwupEnv.Item("C"),
                SwupEnv.Item("D"), SwupEnv.Item("E"), SwupEnv.Item("F"));
            // C is in the queue and is left out of the to-install list.
            _env.List(SwupEnv.Queue, SwupEnv.Item("C", status: "installation_requested"));
            // Compared with the last scan at 1000: D failed after it and stays, E completed after
            // it and is dropped, and F completed before it and stays.
            _env.History(
                SwupEnv.Item("D", status: "installation_failed", time: 1500),
                SwupEnv.Item("E", status: "installation_completed", time: 1500),
                SwupEnv.Item("F", status: "installation_completed", time: 500));

            Assert.Equal(new[] { "A", "D", "F" }, _env.Show(false).Select(item => item.UpdateId));
        }

        [Fact]
        public void InstallationsListQueueByStageThenHistoryWithoutObsoleteFailures()
        {
            _env.List(SwupEnv.Missing, SwupEnv.Item("V"));
            // The queue is given as Y then X; X is executing, so it is listed first.
            _env.List(SwupEnv.Queue,
                SwupEnv.Item("Y", status: "installation_requested"),
                SwupEnv.Item("X", status: "installation_executing"));
            // X's history row merges into its queue row and gives it time 900. W failed and is no
            // longer missing, so it is dropped; V failed but is still missing, so it is kept.
            _env.History(
                SwupEnv.Item("X", status: "installation_completed", time: 900),
                SwupEnv.Item("Z", status: "installation_completed", time: 800),
                SwupEnv.Item("W", status: "installation_failed", time: 500),
                SwupEnv.Item("V", status: "installation_failed", time: 500));
            // A pending restart marks every listed item as needing a reboot.
            _env.Api.SetValue(SwupEnv.RestartNeeded, true);

            var list = _env.Show(true);

            Assert.Equal(new[] { "X", "Y", "Z", "V" }, list.Select(item => item.UpdateId));
            Assert.Equal(900, list[0].InstallationTime);
            Assert.All(list, item => Assert.True(item.Status.IsRebootRequired));
        }

        [Fact]
        public void RefreshTouchesTheListOnlyOnChangeAndKeepsSelections()
        {
            _env.List(SwupEnv.Missing, SwupEnv.Item("A"), SwupEnv.Item("B"));
            var refresher = _env.Refresher(false);
            var list = new ObservableCollection<UpdateItem>();
            refresher.Refresh(list, "");
            var first = list.ToList();
            var changes = 0;
            list.CollectionChanged += (sender, args) => changes++;

            // An unchanged source raises no CollectionChanged and keeps the same item objects.
            refresher.Refresh(list, "");
            Assert.Equal(0, changes);
            Assert.Same(first[0], list[0]);

            first[0].IsSelectedForUpdate = true;
            // Changing B's code makes the refresh replace the items, yet A's selection carries
            // over to its new object.
            _env.List(SwupEnv.Missing, SwupEnv.Item("A"), SwupEnv.Item("B", code: "5"));
            refresher.Refresh(list, "");

            Assert.NotSame(first[0], list[0]);
            Assert.True(list.Single(item => item.UpdateId == "A").IsSelectedForUpdate);
            Assert.False(list.Single(item => item.UpdateId == "B").IsSelectedForUpdate);

            changes = 0;
            // Losing admin rights changes each item's install info, so the list is rewritten.
            _env.Os.IsAdministrator = false;
            refresher.Refresh(list, "");
            Assert.NotEqual(0, changes);
            Assert.All(list, item => Assert.False(item.CanInstallInfo.CanExecute));

            changes = 0;
            _env.Api.SetValue(SwupEnv.RestartNeeded, true);
            refresher.Refresh(list, "");
            Assert.NotEqual(0, changes);
            Assert.All(list, item => Assert.True(item.Status.IsRebootRequired));
        }

        [Theory]
        [InlineData("installation_failed", 900, true)]
        [InlineData("installation_failed", 901, false)]
        [InlineData("installation_completed", 900, false)]
        public void FakeRowStaysUntilTheRealRowIsNewerOrNoError(string status, long time, bool fakeStays)
        {
            _env.List(SwupEnv.Missing, SwupEnv.Item("X"));
            _env.History(SwupEnv.Item("X", status: "installation_failed", time: 900));
            var list = _env.Show(true);
            // The fake row is a clone of the real X row, marked IsFake.
            var fake = list.Single().ShallowClone();
            fake.IsFake = true;
            list.Clear();
            list.Add(fake);

            // The fake stays only for a failed row with the same time, 900; a newer time (901) or
            // a completed status replaces it with the real row.
            _env.History(SwupEnv.Item("X", status: status, time: time));
            _env.Refresher(true).Refresh(list, "");

            Assert.Equal(fakeStays, ReferenceEquals(fake, list.Single()));
            Assert.Equal(fakeStays, list.Single().IsFake);
        }

        /// <summary>
        /// In these rows nothing installs without admin; acquire_from_vendor installs only with the
        /// proxy set to always and a non-empty URL, and automatic installs with admin and no proxy.
        /// </summary>
        [Theory]
        [InlineData(false, "always", "http://proxy.test", "automatic", false)]
        [InlineData(true, "always", "http://proxy.test", "acquire_from_vendor", true)]
        [InlineData(true, "always", "", "acquire_from_vendor", false)]
        [InlineData(true, "never", "http://proxy.test", "acquire_from_vendor", false)]
        [InlineData(true, "never", "", "automatic", true)]
        public void CanInstallFollowsRightsThenProxyThenDownloadMethod(bool admin, string useProxy, string url, string method, bool canInstall)
        {
            _env.Os.IsAdministrator = admin;
            _env.Api.SetValue(SwupEnv.UseProxy, useProxy);
            _env.Api.SetValue(SwupEnv.ProxyUrl, url);
            _env.List(SwupEnv.Missing, SwupEnv.Item("A", method: method), SwupEnv.Item("B", method: method));

            var list = _env.Show(false);

            Assert.All(list, item => Assert.Equal(canInstall, item.CanInstallInfo.CanExecute));
            if (!admin)
            {
                Assert.All(list, item => Assert.Equal("Unavailable: no admin", item.CanInstallInfo.Reason));
            }
        }
    }
}

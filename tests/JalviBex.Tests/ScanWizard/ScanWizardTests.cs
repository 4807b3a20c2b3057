using System;
using System.Collections.Generic;
using System.Linq;
using JalviBex.Api;
using JalviBex.Api.Stub;
using JalviBex.ScanWizard;
using JalviBex.ScanWizard.ScanApiHandlers;
using JalviBex.ScanWizard.View;
using JalviBex.ScanWizard.ViewModel;
using Newtonsoft.Json;
using Xunit;

namespace JalviBex.Tests.ScanWizard
{
    public class ScanWizardTests
    {
        /// <summary>
        /// Option names ignore case, and the argument after a folder scan type becomes a target.
        /// /ScanMode=dart wins over /AppExclusions, which takes the next argument as its target but
        /// not "--x". Targets are joined with ";" for comparison.
        /// </summary>
        [Theory]
        [InlineData(new string[0], ProgramOptions.ScanMode.ScanWizard, ScanApiScanType.Quick, "")]
        [InlineData(new[] { "/ScanType=full" }, ProgramOptions.ScanMode.ScanWizard, ScanApiScanType.Full, "")]
        [InlineData(new[] { "/scantype=FOLDER", "C:\\x" }, ProgramOptions.ScanMode.ScanWizard, ScanApiScanType.Folder, "C:\\x")]
        [InlineData(new[] { "/ScanMode=dart", "/AppExclusions" }, ProgramOptions.ScanMode.DART, ScanApiScanType.Quick, "")]
        [InlineData(new[] { "/AppExclusions", "f|n|t", "--x" }, ProgramOptions.ScanMode.ExcludeApps, ScanApiScanType.Quick, "f|n|t")]
        public void ProgramOptions_ParseModeTypeAndTargets(string[] args, ProgramOptions.ScanMode mode, ScanApiScanType type, string targets)
        {
            var options = new ProgramOptions(args);
            Assert.Equal(mode, options.UIMode);
            Assert.Equal(type, options.ScanningType);
            Assert.Equal(targets, string.Join(";", options.Targets));
        }

        [Fact]
        public void ConnectionHandler_WaitsForConnectedState()
        {
            using (var handler = new ConnectionHandler())
            {
                // Waiting times out until the state turns connected, and times out again once it
                // turns back.
                Assert.False(handler.WaitForConnection(TimeSpan.FromMilliseconds(100)));
                handler.OnConnectionStateChanged(true);
                Assert.True(handler.WaitForConnection(TimeSpan.FromMilliseconds(100)));
                handler.OnConnectionStateChanged(false);
                Assert.False(handler.WaitForConnection(TimeSpan.FromMilliseconds(10)));
            }
        }

        [Fact]
        public void CleaningHandler_FillsCleaningDataFromProgress()
        {
            var api = new FakeScanApi();
            var data = new ScanningTaskData();
            var handler = new CleaningHandler(api, data);

            api.Raise(ScanProgressEventType.CleaningProgress, "{\"cleaned\":1,\"failed\":1,\"percent_done\":40,\"processed\":2,\"total\":3}");
            // A general Progress event must not change the cleaning percentage, which stays at 40.
            api.Raise(ScanProgressEventType.Progress, "{\"percent_done\":90}");
            Assert.Equal(40, data.CleaningProgress.Percentage);
            Assert.Equal(2u, data.CleaningProcessed);
            Assert.Equal(1u, data.CleaningFailed);
            Assert.Equal(3u, data.CleaningTotal);

            api.Raise(ScanProgressEventType.CleaningDone, "{\"reboot_needed\":true}");
            Assert.True(data.RebootNeeded);

            // After Dispose the handler no longer listens, so the later CleaningDone leaves
            // RebootNeeded true.
            handler.Dispose();
            api.Raise(ScanProgressEventType.CleaningDone, "{\"reboot_needed\":false}");
            Assert.True(data.RebootNeeded);
        }

        [Fact]
        public void Excluder_BuildsCommandLineAndMergesStoredExclusions()
        {
            var apps = new List<ExcludedApp> { new ExcludedApp("n", "Virus", "f.exe"), new ExcludedApp("m", "Spyware", "g.exe") };
            // Each app becomes a quoted "file|name|type" item, separated by spaces. This order
            // differs from the constructor's name, type, file.
            Assert.Equal("\"f.exe|n|Virus\" \"g.exe|m|Spyware\"", TestExcluder.CommandLine(apps));

            var provider = new SettingsProviderStub();
            // The stored n/Virus entry equals the first app because file names are ignored. The
            // merge therefore holds two entries, not three, and the stored one keeps its null file
            // name.
            provider.SetJson(TestExcluder.Setting, "[{\"name\":\"n\",\"type\":\"Virus\"}]");
            TestExcluder.Append(new SettingsApi(provider), apps);
            var stored = JsonConvert.DeserializeObject<List<ExcludedApp>>(provider.GetJson(TestExcluder.Setting)).OrderBy(a => a.Name).ToList();
            Assert.Equal(2, stored.Count);
            Assert.Equal(new[] { "m", "n" }, stored.Select(a => a.Name));
            Assert.Equal("g.exe", stored[0].FileName);
            Assert.Null(stored[1].FileName);

            // With no stored setting, the merged list holds just the appended app.
            var empty = new SettingsProviderStub();
            TestExcluder.Append(new SettingsApi(empty), apps.Take(1).ToList());
            Assert.Single(JsonConvert.DeserializeObject<List<ExcludedApp>>(empty.GetJson(TestExcluder.Setting)));
            Assert.Throws<ArgumentNullException>(() => TestExcluder.Append(null, apps));

            var broken = new SettingsProviderStub();
            // Unparsable stored JSON is not swallowed; the JsonException reaches the caller.
            broken.SetJson(TestExcluder.Setting, "{");
            Assert.ThrowsAny<JsonException>(() => TestExcluder.Append(new SettingsApi(broken), apps));
        }

        [Fact]
        public void ScanEvent_StartCreatesAndEndUpdatesOneEvent()
        {
            var scanEvent = new RecordingScanEvent();
            // START creates with reference 0, and CreateOrUpdate returns 7. The next end event
            // updates reference 7, a further end event updates -1, and an empty type makes no
            // call.
            scanEvent.Create(ScanEvent.START);
            scanEvent.Create(ScanEvent.END_CLEAN, new Uri("file:///tmp/report.html"));
            scanEvent.Create(ScanEvent.END_INFECTIONS);
            scanEvent.Create("");
            Assert.Equal(new[] { "Create:0", "Update:7", "Update:-1" }, scanEvent.Calls);
            var end = scanEvent.Events[1];
            Assert.Equal(EventImportance.OK, end.Importance);
            Assert.Equal(EventCategory.Security, end.Category);
            Assert.Equal(EventActionType.Link, end.Action.Type);
            Assert.Equal("file:///tmp/report.html", end.Action.Context);

            // With Fail set, CreateOrUpdate throws EventException. The test passes only if Create
            // keeps it from escaping.
            scanEvent.Fail = true;
            scanEvent.Create(ScanEvent.START);
        }

        [Fact]
        public void ProductUpdatePreventer_DefersUntilScanEnds()
        {
            using (var preventer = new TestPreventer())
            {
                // Updates are deferred until a scan ends. Done and Error both allow them, and a
                // new Progress event defers again.
                Assert.Equal(OneClientProductUpdateResponse.Defer, preventer.Ask());
                preventer.OnScanProgress(this, new ScanApiProgressEventArgs { Type = ScanProgressEventType.Done });
                Assert.Equal(OneClientProductUpdateResponse.Ok, preventer.Ask());
                preventer.OnScanProgress(this, new ScanApiProgressEventArgs { Type = ScanProgressEventType.Progress });
                Assert.Equal(OneClientProductUpdateResponse.Defer, preventer.Ask());
                preventer.OnScanProgress(this, new ScanApiProgressEventArgs { Type = ScanProgressEventType.Error });
                Assert.Equal(OneClientProductUpdateResponse.Ok, preventer.Ask());
                Assert.Throws<ArgumentNullException>(() => preventer.OnScanProgress(this, null));
            }
        }

        [Fact]
        public void ExcludedApp_EqualityAndOrderIgnoreCaseAndFileName()
        {
            // Equality ignores case and file name, and ordering compares name first, then type.
            Assert.Equal(new ExcludedApp("N", "virus", "a"), new ExcludedApp("n", "Virus", "b"));
            Assert.True(new ExcludedApp("a", "z") < new ExcludedApp("b", "a"));
            Assert.True(new ExcludedApp("a", "a") < new ExcludedApp("a", "b"));
            // Comparing with anything but an ExcludedApp throws ArgumentException.
            Assert.Throws<ArgumentException>(() => new ExcludedApp().CompareTo("x"));
            var comparer = new ExcludedAppComparer();
            // ExcludedAppComparer is case-sensitive, unlike Equals.
            Assert.False(comparer.Equals(new ExcludedApp("N", "Virus"), new ExcludedApp("n", "Virus")));
        }

        [Fact]
        public void ProgressMessages_ParseFromJson()
        {
            // Wire names differ from the properties: item maps to FullFilename, scanned to
            // TotalItemCount, and type 1 to TargetType.File.
            var progress = JsonConvert.DeserializeObject<ScanProgress>("{\"infections\":2,\"item\":\"C:\\\\a.exe\",\"percentage\":55,\"scanned\":900,\"type\":1}");
            Assert.Equal(2, progress.InfectionCount);
            Assert.Equal("C:\\a.exe", progress.FullFilename);
            Assert.Equal(55, progress.Percentage);
            Assert.Equal(900, progress.TotalItemCount);
            Assert.Equal(TargetType.File, progress.ScanType);

            var done = JsonConvert.DeserializeObject<ScanDone>("{\"infections\":1,\"result\":0,\"scanned\":10}");
            Assert.Equal(ScanResult.Completed, done.Result);
            Assert.Equal(10, done.ScannedCount);
            Assert.True(JsonConvert.DeserializeObject<CleanEnd>("{\"reboot_needed\":true}").RebootNeeded);
        }

        [Fact]
        public void ScanningTaskData_CleaningDecisionsAndCounters()
        {
            // Only a "clean" action needs cleaning; "exclude" and "none" do not. MarkAllSkipped
            // sets every action to "none".
            var data = new ScanningTaskData { Infections = new List<Infection> { Inf("exclude"), Inf("none") } };
            Assert.False(data.IsCleaningNeeded());
            data.Infections.Add(Inf("clean"));
            Assert.True(data.IsCleaningNeeded());
            data.MarkAllSkipped();
            Assert.All(data.Infections, i => Assert.Equal("none", i.DefaultAction));
            Assert.False(data.IsCleaningNeeded());

            // A negative Failed count cannot become the unsigned CleaningFailed, so the setter
            // throws OverflowException.
            Assert.Throws<OverflowException>(() => data.CleaningProgress = new CleanProgress { Failed = -1 });
        }

        /// <summary>
        /// The rows follow a priority: a user stop wins over infections, then zero infections, then
        /// skipped handling, then failed cleanings, and otherwise plain infections. An empty report
        /// path gives no link, no notification and a disabled report command.
        /// </summary>
        [Theory]
        [InlineData(true, 3u, false, 0u, "compsec.on_demand_scan.cancelled")]
        [InlineData(false, 0u, false, 0u, "compsec.on_demand_scan.ended_clean")]
        [InlineData(false, 3u, true, 0u, "compsec.on_demand_scan.skipped_clean")]
        [InlineData(false, 3u, false, 1u, "compsec.on_demand_scan.cleaning_issues")]
        [InlineData(false, 3u, false, 0u, "compsec.on_demand_scan.ended_infections")]
        public void EndPageViewModel_PicksEndEvent(bool stopped, uint infections, bool skipped, uint failed, string expected)
        {
            var data = new ScanningTaskData { InfectionsCount = infections, HandlingWasSkipped = skipped, CleaningFailed = failed };
            data.ScanningStoppedByUser = stopped;
            var scanEvent = new FakeScanEvent();
            var model = new TestEndPageViewModel(scanEvent);
            model.SetupContent(data, "");
            Assert.Equal(expected, scanEvent.Type);
            Assert.Null(scanEvent.Report);
            Assert.Equal(0, model.Notifier.Calls);
            Assert.False(model.ShowReportCommand.CanExecute(null));
        }

        [Fact]
        public void EndPageViewModel_WithReport_LinksItAndNotifiesMainGui()
        {
            var scanEvent = new FakeScanEvent();
            var model = new TestEndPageViewModel(scanEvent);
            // RebootNeeded switches the close button to the restart text, seen here as its id
            // because GetString returns the id. The report path becomes the event link, and the
            // main GUI is notified once.
            model.SetupContent(new ScanningTaskData { RebootNeeded = true }, "/tmp/report.html");
            Assert.Equal(new Uri("/tmp/report.html"), scanEvent.Report);
            Assert.Equal(1, model.Notifier.Calls);
            Assert.True(model.ShowReportCommand.CanExecute(null));
            Assert.Equal("ScanWizard.RestartButton", model.CloseText);
        }

        private static Infection Inf(string action) => new Infection { InfectionName = "n", DefaultAction = action };

        private class FakeScanApi : IScanApi
        {
            public ScanApiError LastError => ScanApiError.Success;
            public event EventHandler<ScanApiProgressEventArgs> OnProgress;
            public void Raise(ScanProgressEventType type, string content) =>
                OnProgress?.Invoke(this, new ScanApiProgressEventArgs { Type = type, Content = content });
            public bool StartScanning(ScanApiConfig config) => true;
            public bool AbortScan() => true;
            public bool RemoveInfections(string infections) => true;
            public string GetScanReports(ref string jsonReport) => null;
            public bool UpdateRemovalResults(string infections) => true;
        }

        /// <summary>
        /// This class exposes the protected static helpers of Excluder to the test.
        /// </summary>
        private class TestExcluder : Excluder
        {
            public const string Setting = "windows.computer_security.internal.excluded_apps";
            public static string CommandLine(List<ExcludedApp> apps) => GenerateCommandLineParameters(apps);
            public static void Append(ISettings settings, List<ExcludedApp> apps) => AppendInfectionsToExistingExclusions(settings, apps);
        }

        private class RecordingScanEvent : ScanEvent
        {
            public readonly List<string> Calls = new List<string>();
            public readonly List<FsEvent> Events = new List<FsEvent>();
            public bool Fail;

            protected override FsEvent CreateFsEvent(string eventType, EventImportance importance, EventCategory category)
            {
                var ev = new RecordingFsEvent(this, eventType, importance, category);
                Events.Add(ev);
                return ev;
            }

            private class RecordingFsEvent : FsEvent
            {
                private readonly RecordingScanEvent _owner;

                public RecordingFsEvent(RecordingScanEvent owner, string type, EventImportance importance, EventCategory category)
                    : base(type, importance, category)
                {
                    _owner = owner;
                }

                protected override long CreateOrUpdate(EventOperation op, string sid, long referenceId)
                {
                    if (_owner.Fail) { throw new EventException(EventError.Generic, "failed"); }
                    _owner.Calls.Add($"{op}:{referenceId}");
                    // The returned 7 becomes the reference used by the next update, as the
                    // recorded calls show.
                    return 7;
                }
            }
        }

        private class TestPreventer : ProductUpdatePreventer
        {
            public OneClientProductUpdateResponse Ask() => OnProductUpdateNotification(DateTime.Now);
        }

        private class FakeScanEvent : IScanEvent
        {
            public string Type;
            public Uri Report;
            public void Create(string eventType, Uri reportUrl = null) { Type = eventType; Report = reportUrl; }
        }

        private class CountingNotifier : CuifGuiNotifier
        {
            public int Calls;
            public override void NotifyMainGuiOfNewReport() => Calls++;
        }

        private class TestEndPageViewModel : EndPageViewModel
        {
            public readonly CountingNotifier Notifier = new CountingNotifier();
            public TestEndPageViewModel(IScanEvent scanEvent) : base(scanEvent) { }
            protected override string GetString(string id) => id;
            protected override CuifGuiNotifier CreateGuiNotifier() => Notifier;
        }
    }
}

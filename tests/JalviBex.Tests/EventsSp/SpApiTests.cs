/*
 * Checks the JalviBex.Api layer, loaded under the spapi alias, in two classes. SpApiTests covers
 * pieces that need no platform library: request JSON, Target's offered-action rule, native string
 * layouts, a struct layout and the private flattening of changed setting names.
 * ScanningSessionTests registers a request on a ScanningSession through the private AddRequest. It
 * then feeds the private native callbacks JSON held in unmanaged memory, tagged with the same
 * request id, and reads the managed events they raise. Private members are reached by reflection,
 * so renaming them breaks these tests only at run time.
 */
extern alias spapi;
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.InteropServices;
using spapi::JalviBex.Api;
using spapi::JalviBex.Base;
using Newtonsoft.Json.Linq;
using Xunit;
using Action = spapi::JalviBex.Api.Action;

namespace JalviBex.Tests.EventsSp
{
    public class SpApiTests
    {
        [Fact]
        public void SpApi_WithoutPlatformLibrary_Throws()
        {
            // Constructing SpApi must fail when the platform library cannot be loaded; any
            // exception type passes.
            Assert.ThrowsAny<Exception>(() => new SpApi());
        }

        [Fact]
        public void RequestJson()
        {
            // A default system scan writes action 0, efl 66048 and prgrs 1000; keys come out in
            // alphabetical order, both inside par and at the top level.
            Assert.Equal("{\"methd\":\"scan\",\"par\":{\"action\":0,\"efl\":66048,\"mode\":\"sysscan\",\"prgrs\":1000},\"sess\":\"S\"}",
                new SystemScanRequest { Session = "S" }.ToJson());
            // ProgressInterval is written in milliseconds, so 1.5 seconds becomes prgrs 1500, and
            // Action.Block is written as 4.
            var block = new SystemScanRequest { Action = Action.Block, ProgressInterval = TimeSpan.FromSeconds(1.5) };
            Assert.Contains("\"par\":{\"action\":4,\"efl\":66048,\"mode\":\"sysscan\",\"prgrs\":1500}", block.ToJson());
            // A trust check carries only the file path and the mode; the backslash is escaped once
            // by JSON and again by the C# literal.
            Assert.Contains("\"par\":{\"file\":\"C:\\\\a.exe\",\"mode\":\"trustcheck\"}", new TrustCheckRequest { FilePath = "C:\\a.exe" }.ToJson());
            // Cancel puts the task id in par and, with no session set, writes an empty sess.
            Assert.Equal("{\"methd\":\"cancel\",\"par\":{\"tskid\":7},\"sess\":\"\"}", new CancelScanRequest { TaskId = 7 }.ToJson());
        }

        [Fact]
        public void Target_RefusesActionNotOffered()
        {
            // The constructor's action list is the set that later assignments are checked against;
            // here only Delete is offered.
            var target = new Target("t", Action.Delete);
            target.Action = Action.Delete;
            // Assigning an action that was not offered throws and leaves the earlier value in
            // place.
            Assert.Throws<ArgumentOutOfRangeException>(() => target.Action = Action.Block);
            Assert.Equal(Action.Delete, target.Action);
        }

        [Theory]
        [InlineData(new[] { "a", "\u00e9" }, new byte[] { 0x61, 0, 0xC3, 0xA9, 0, 0 })]
        [InlineData(new string[0], new byte[] { 0, 0 })]
        public void MultiString_Layout(string[] strings, byte[] expected)
        {
            // Expected bytes are each string in UTF-8 followed by one zero byte, then a closing
            // zero byte; an empty list still gives two zero bytes rather than one.
            using (var ms = new MultiString(strings))
            {
                var bytes = new byte[expected.Length];
                // Only as many bytes as expected are copied from the native block, so nothing past
                // the layout is checked.
                Marshal.Copy(ms.GetAddress(), bytes, 0, bytes.Length);
                Assert.Equal(expected, bytes);
            }
        }

        [Fact]
        public void Utf8String_IsZeroTerminated()
        {
            using (var s = new SpApi.Utf8String("abcdefgh"))
            {
                // Eight ASCII characters take eight bytes, so the terminator sits at offset 8.
                Assert.Equal(0, Marshal.ReadByte(s.Handle, 8));
                Assert.Equal("abcdefgh", SpApi.StringFromUtf8(s.Handle));
            }
        }

        [Fact]
        public void OasCallbacksCommand_IsUnpadded()
        {
            // The declaration in SpApiDll and the one in JalviBex.Sp.Api must have the same native
            // size, and OnAlertNotification must start at byte 4, with no padding before it.
            Assert.Equal(Marshal.SizeOf(typeof(SpApiDll.SetOasCallbacksCommand)), Marshal.SizeOf(typeof(spapi::JalviBex.Sp.Api.FsSpCmdSetOasCallbacks)));
            Assert.Equal(new IntPtr(4), Marshal.OffsetOf(typeof(spapi::JalviBex.Sp.Api.FsSpCmdSetOasCallbacks), "OnAlertNotification"));
        }

        [Fact]
        public void ChangedSettingNames_AreFlattened()
        {
            // GetNameList is private and static; it is invoked with the JSON object, an empty
            // string and a uint depth.
            var getNames = typeof(SpApi).GetMethod("GetNameList", BindingFlags.NonPublic | BindingFlags.Static);
            // Nested objects flatten to dotted paths; the array e counts as one name, and the
            // empty object f gives none.
            var names = (List<string>)getNames.Invoke(null, new object[] { JObject.Parse("{\"a\":{\"b\":1,\"c\":{\"d\":2}},\"e\":[1],\"f\":{}}"), "", 0u });
            Assert.Equal(new[] { "a.b", "a.c.d", "e" }, names);

            var deep = JObject.Parse("{\"x\":{\"x\":1}}");
            // Starting at depth 99, even two levels exceed the limit; reflection wraps the
            // exception, so the inner message is checked.
            var ex = Assert.Throws<TargetInvocationException>(() => getNames.Invoke(null, new object[] { deep, "", 99u }));
            Assert.Contains("Too deep", ex.InnerException.Message);
        }
    }

    public class ScanningSessionTests
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so each test gets a fresh session,
        /// constructed here with null.
        /// </summary>
        private readonly ScanningSession _session = new ScanningSession(null);
        /// <summary>
        /// This id is given to every tracked request and passed back in every callback, so the
        /// session can match a callback to its request.
        /// </summary>
        private readonly IntPtr _requestId = new IntPtr(41);

        private void Track(IScanRequest request)
        {
            request.RequestId = _requestId;
            // AddRequest is private; calling it is what makes the request known to the session
            // before any callback arrives.
            typeof(ScanningSession).GetMethod("AddRequest", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(_session, new object[] { request });
        }

        private void Callback(string name, params object[] args)
        {
            typeof(ScanningSession).GetMethod(name, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(_session, args);
        }

        private void TaskEvent(uint notification, string json)
        {
            // The JSON goes into unmanaged ANSI memory and is freed even when the handler throws.
            IntPtr text = Marshal.StringToHGlobalAnsi(json);
            // 3u is the task id the assertions expect back; in these tests notification 0 reports
            // an infection, 1 progress and 2 a failure.
            try { Callback("TaskEventHandler", IntPtr.Zero, 3u, notification, text, _requestId, IntPtr.Zero, 0u); }
            finally { Marshal.FreeHGlobal(text); }
        }

        private void TaskCompleted(string json)
        {
            IntPtr text = Marshal.StringToHGlobalAnsi(json);
            try { Callback("TaskCompletedHandler", IntPtr.Zero, 3u, _requestId, SpApiDll.TaskCompletionStatus.DoneOk, text); }
            finally { Marshal.FreeHGlobal(text); }
        }

        [Fact]
        public void Infection_IsReported()
        {
            Track(new SystemScanRequest());
            var found = new List<InfectionEventArgs>();
            _session.OnInfectionFound += (s, e) => found.Add(e);

            // A full infection record: AppliedAction 2 must read as Delete, RecommendedAction 1 as
            // Disinfect, Systemwide 1 as true and obj type 1 as File.
            TaskEvent(0, "{\"InfectionName\":\"EICAR\",\"InfectionFamily\":1,\"InfectionType\":2,\"AppliedAction\":2," +
                "\"RecommendedAction\":1,\"Systemwide\":1,\"QuarantineId\":\"q\",\"ProcessId\":9,\"UserSessionId\":4," +
                "\"obj\":{\"type\":1,\"ref\":\"C:\\\\e.com\",\"sha1\":\"ab\"}}");
            // A record without obj gives ObjType Unknown with an empty ObjRef and SHA1, and
            // Systemwide 2 reads as false.
            TaskEvent(0, "{\"InfectionName\":\"R\",\"InfectionFamily\":2,\"InfectionType\":3,\"Systemwide\":2}");

            Assert.Equal(2, found.Count);
            var e1 = found[0];
            Assert.Equal(new object[] { 3u, "EICAR", InfectionType.Virus, Action.Delete, Action.Disinfect, true, "q", 9u, 4u, ScanObjectType.File, "C:\\e.com", "ab" },
                new object[] { e1.TaskId, e1.InfectionName, e1.InfectionType, e1.AppliedAction, e1.RecommendedAction, e1.Systemwide, e1.QuarantineId, e1.ProcessId, e1.UserSessionId, e1.ObjType, e1.ObjRef, e1.SHA1 });
            Assert.Equal(new object[] { InfectionType.Riskware, false, ScanObjectType.Unknown, "", "" },
                new object[] { found[1].InfectionType, found[1].Systemwide, found[1].ObjType, found[1].ObjRef, found[1].SHA1 });
        }

        [Fact]
        public void Failure_IsReported()
        {
            Track(new SystemScanRequest());
            ScanFailedEventArgs failed = null;
            _session.OnScanFailed += (s, e) => failed = e;

            // obj type 4 maps to ScanObjectType.Memory, and Error keeps its negative sign.
            TaskEvent(2, "{\"Error\":-5,\"FmError\":6,\"EngineId\":7,\"Engine\":\"en\",\"obj\":{\"type\":4,\"ref\":\"r\",\"sha1\":\"s\"}}");

            Assert.Equal(new object[] { -5, 6, 7, "en", ScanObjectType.Memory, "r", "s" },
                new object[] { failed.Error, failed.FmError, failed.EngineId, failed.Engine, failed.ObjType, failed.ObjRef, failed.SHA1 });
        }

        [Theory]
        [InlineData(true, "{\"obj\":{\"ref\":\"sys.dll\"},\"stats\":{\"inf_c\":1,\"perc\":50,\"tot_c\":10}}", "sys.dll", 0u)]
        [InlineData(false, "{\"stats\":{\"SpywareCount\":2,\"tot_c\":10,\"inf_c\":1,\"perc\":50,\"FullFilename\":\"f.txt\"}}", "f.txt", 2u)]
        public void Progress_IsReported(bool systemScan, string json, string file, uint spyware)
        {
            // The current file comes from obj.ref for a system scan and from stats.FullFilename
            // for a file scan; a missing SpywareCount reads as 0.
            Track(systemScan ? (IScanRequest)new SystemScanRequest() : new FileScanRequest());
            object[] progress = null;
            _session.OnProgress += (s, e) => progress = new object[] { e.TaskId, e.TotalFileCount, e.InfectionCount, e.ScannedPercentage, e.CurrentFilename, e.SpywareCount };

            TaskEvent(1, json);

            Assert.Equal(new object[] { 3u, 10u, 1u, 50u, file, spyware }, progress);
        }

        /// <summary>
        /// With Status 0 the counts come from stats; with Status 1, Infected 4 fills both the
        /// infection count and the total file count, and CompleteStatus stays 0.
        /// </summary>
        [Theory]
        [InlineData("{\"Status\":0,\"stats\":{\"CompleteStatus\":1,\"inf_c\":2,\"tot_c\":30}}", 1u, 2u, 30u, 0u)]
        [InlineData("{\"Status\":1,\"Infected\":4,\"ArchiveNestedDepth\":3}", 0u, 4u, 4u, 3u)]
        public void Completion_IsReportedOnce(string json, uint completeStatus, uint infections, uint total, uint depth)
        {
            Track(new SystemScanRequest());
            var finished = new List<CompleteEventArgs>();
            _session.OnFinished += (s, e) => finished.Add(e);

            // The completion arrives twice and a progress event follows, yet exactly one finished
            // event may be raised.
            TaskCompleted(json);
            TaskCompleted(json);
            TaskEvent(1, "{\"stats\":{}}");

            var done = Assert.Single(finished);
            Assert.Equal(new object[] { 3u, completeStatus, infections, total, depth },
                new object[] { done.TaskId, done.CompleteStatus, done.InfectionCount, done.TotalFileCount, done.ArchiveNestedDepth });
        }
    }
}

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Principal;
using JalviBex.Api;
using JalviBex.Api.EventInternal;
using Newtonsoft.Json;
using Xunit;

namespace JalviBex.Tests.EventsSp
{
    public class EventsTests
    {
        [Fact]
        public void CreateEvent_WithoutEventStore_ThrowsServiceUnavailable()
        {
            // The test process has no event store, so Create is expected to fail.
            var ev = new FsEvent("compsec.on_demand_scan.started", EventImportance.Info, EventCategory.Security)
            {
                Action = new EventAction(EventActionType.Link, EventActionFlags.None, "file:///r.html", "")
            };

            var ex = Assert.Throws<EventException>(() => ev.Create());
            Assert.Equal(EventError.ServiceUnavailable, ex.Error);
            // The inner exception carries the underlying failure that caused ServiceUnavailable.
            Assert.NotNull(ex.InnerException);
            // Dispose is called twice to show that a second call does not throw.
            ev.Dispose();
            ev.Dispose();
        }

        private class RecordingEvent : FsEvent
        {
            public readonly List<string> Calls = new List<string>();

            public RecordingEvent() : base("t", EventImportance.OK, EventCategory.Update) { }

            public IReadOnlyDictionary<string, string> Props => Properties;
            public IReadOnlyList<EventRecord> Rows => Records;

            /// <summary>
            /// Overriding CreateOrUpdate skips the event store; the 3 returned here comes back out
            /// of Create.
            /// </summary>
            protected override long CreateOrUpdate(EventOperation op, string sid, long referenceId)
            {
                Calls.Add(op + "|" + sid + "|" + referenceId);
                return 3;
            }
        }

        [Fact]
        public void FsEvent_OperationsAndProperties()
        {
            var ev = new RecordingEvent();
            Assert.Equal(3, ev.Create());
            ev.Create("S-1-5-18");
            ev.CreateForAll();
            ev.Update(5);
            // Create without a SID passes an empty SID and reference 0; only Update passes its
            // reference id.
            Assert.Equal(new[] { "Create||0", "Create|S-1-5-18|0", "CreateForAll||0", "Update||5" }, ev.Calls);

            ev.SetProperty("n", "v");
            ev.SetProperty("m", "w");
            // Setting a property to "" removes it, so only "m" is left.
            ev.SetProperty("n", "");
            Assert.Equal(new[] { "m" }, ev.Props.Keys);

            ev.AddRecord(new EventRecord());
            ev.AddRecords(new[] { new EventRecord(), new EventRecord() });
            Assert.Equal(3, ev.Rows.Count);
        }

        private class JsonFilter : EventHistoryFilter
        {
            public string[] Texts => new[] { GenerateSidFilterJson(), GenerateExpirationFilterJson(), GenerateCategoryFilterJson() };
        }

        [Fact]
        public void Filter_BuildsConditionJson()
        {
            var filter = new JsonFilter();
            // With no conditions every filter text is empty, and Generate leaves the filter
            // invalid without throwing.
            Assert.Equal(new[] { "", "", "" }, filter.Texts);
            filter.Generate();
            Assert.False(filter.IsValid);

            var system = new SecurityIdentifier("S-1-5-18");
            filter.AddSidCondition(system);
            // Adding the same SID a second time keeps only one entry.
            filter.AddSidCondition(new[] { system });
            filter.SetExpirationCondition(FilterExpirationCondition.NoExpiration | FilterExpirationCondition.NotExpired);
            filter.AddCategoryCondition(new[] { EventCategory.Security, EventCategory.Update });
            // NoExpiration maps to "null" and NotExpired to "not_expired"; categories are written
            // as numbers, Security as 4 and Update as 6.
            Assert.Equal(new[] { "[\"S-1-5-18\"]", "[\"null\",\"not_expired\"]", "[4,6]" }, filter.Texts);

            filter.ShowAllUsers = true;
            // ShowAllUsers replaces the SID list with ["all"].
            Assert.Equal("[\"all\"]", filter.Texts[0]);

            // Once conditions exist, Generate needs the event store and fails with
            // ServiceUnavailable.
            Assert.Equal(EventError.ServiceUnavailable, Assert.Throws<EventException>(() => filter.Generate()).Error);
            filter.Dispose();
        }

        [Fact]
        public void Filter_NullArgumentsThrow()
        {
            var filter = new EventHistoryFilter();
            Assert.Throws<ArgumentNullException>(() => filter.AddSidCondition((SecurityIdentifier)null));
            Assert.Throws<ArgumentNullException>(() => filter.AddSidCondition((IEnumerable<SecurityIdentifier>)null));
            Assert.Throws<ArgumentNullException>(() => filter.AddSidCondition((WindowsIdentity)null));
            Assert.Throws<ArgumentNullException>(() => filter.AddCategoryCondition(null));
        }

        [Fact]
        public void HistoryPage_ReadsEveryMember()
        {
            // Numeric fields map to enums: category 4 is Security, importance 2 is OK and action
            // type 3 is IPC.
            string json = "{\"total\":1,\"count\":1,\"offset\":0,\"data\":[{\"name\":\"n\",\"beginTime\":5,\"category\":4," +
                "\"importance\":2,\"parameters\":{\"0\":\"x\"},\"table\":[{\"f\":\"v\"}],\"sid\":\"S-1-5-18\",\"refId\":7," +
                "\"action\":{\"type\":3,\"context\":\"c;NS;5\",\"parameters\":\"{}\"}}]}";
            var page = JsonConvert.DeserializeObject<EventHistoryList>(json);

            Assert.Equal(1, page.Total);
            var item = Assert.Single(page.Data);
            Assert.Equal("n", item.Name);
            Assert.Equal(5, item.BeginTime);
            Assert.Equal(EventCategory.Security, item.Category);
            Assert.Equal(EventImportance.OK, item.Importance);
            Assert.Equal("x", item.Parameters["0"]);
            Assert.Equal("v", item.Table[0]["f"]);
            Assert.Equal("S-1-5-18", item.Sid);
            Assert.Equal(7, item.RefId);
            Assert.Equal(EventActionType.IPC, item.Action.Type);
            Assert.Equal("c;NS;5", item.Action.Context);
            Assert.Equal("{}", item.Action.Parameters);
        }

        [Fact]
        public void Descriptors_ReadFromFileBesideAssembly()
        {
            string path = Path.Combine(Path.GetDirectoryName(typeof(FsEvent).Assembly.Location), "EventDescriptors.json");
            // The shipped file is saved first so the finally block can restore it after the test
            // rewrites and deletes it.
            string shipped = File.Exists(path) ? File.ReadAllText(path) : null;
            try
            {
                var descriptors = new EventDescriptors();
                descriptors.LoadDescriptors();
                Assert.Contains("compsec.on_demand_scan.ended_clean", descriptors.Descriptors.Keys);

                File.WriteAllText(path, "{\"n\":{\"title\":\"T\",\"table\":{\"type\":\"horizontal\",\"fields\":[{\"header\":\"H\",\"field\":\"f\"}]}}}");
                descriptors.LoadDescriptors();
                Assert.Equal("H", descriptors.Descriptors["n"].Table.Fields.First().Header);

                // Malformed JSON, and later a missing file, leave the descriptors empty instead of
                // throwing.
                File.WriteAllText(path, "{");
                descriptors.LoadDescriptors();
                Assert.Empty(descriptors.Descriptors);

                File.Delete(path);
                descriptors.LoadDescriptors();
                Assert.Empty(descriptors.Descriptors);
            }
            finally
            {
                if (shipped != null) File.WriteAllText(path, shipped);
            }
        }

        private static object Invoke(string method, params object[] args)
        {
            // These private static methods are reached through reflection, so renaming them breaks
            // the tests only at run time.
            return typeof(SendIpcMessageCommand).GetMethod(method, BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, args);
        }

        /// <summary>
        /// The context has the form "channel;owner;type", where NS is NetworkService, LA is
        /// Administrator and US is User. Extra fields are ignored. An unknown owner, an empty
        /// channel, a missing or non-numeric type, a type beyond int range, or a null context all
        /// give null. In the null rows, owner and type are placeholders.
        /// </summary>
        [Theory]
        [InlineData("chan;NS;5", "chan", IpcChannelOwner.NetworkService, 5)]
        [InlineData("c;LA;1;extra", "c", IpcChannelOwner.Administrator, 1)]
        [InlineData("c;US;2", "c", IpcChannelOwner.User, 2)]
        [InlineData("c;XX;1", null, IpcChannelOwner.Administrator, 0)]
        [InlineData(";NS;1", null, IpcChannelOwner.Administrator, 0)]
        [InlineData("c;NS", null, IpcChannelOwner.Administrator, 0)]
        [InlineData("c;NS;x", null, IpcChannelOwner.Administrator, 0)]
        [InlineData("c;NS;99999999999", null, IpcChannelOwner.Administrator, 0)]
        [InlineData(null, null, IpcChannelOwner.Administrator, 0)]
        public void IpcCommand_ParsesActionContext(string context, string channel, IpcChannelOwner owner, int type)
        {
            var parsed = (Tuple<string, IpcChannelOwner, int>)Invoke("ParseActionContext", context);
            if (channel == null)
            {
                Assert.Null(parsed);
                return;
            }
            Assert.Equal(Tuple.Create(channel, owner, type), parsed);
        }

        [Theory]
        [InlineData("{\"a\":1,\"refId\":2}", "{\"a\":1,\"refId\":7}")]
        [InlineData(null, "{\"refId\":7}")]
        [InlineData("[1]", null)]
        [InlineData("oops", null)]
        public void IpcCommand_AddsRefIdToJson(string message, string expected)
        {
            Assert.Equal(expected, (string)Invoke("TweakJsonMessage", message, 7));
        }
    }
}

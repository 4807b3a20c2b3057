using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using JalviBex.Api;
using JalviBex.UI.AppFileControl;
using JalviBex.UI.AppFileControl.Helpers;
using JalviBex.UI.AppFileControl.ViewModel;
using Xunit;

namespace JalviBex.Tests.AppFileControl
{
    public class PlumbingTests
    {
        /// <summary>
        /// Tab names match case-insensitively; an unknown name or an unrelated argument gives index
        /// 0.
        /// </summary>
        [Theory]
        [InlineData("/SelectedTab=BlockedApps", 1)]
        [InlineData("/selectedtab=Protected", 3)]
        [InlineData("/SelectedTab=Bogus", 0)]
        [InlineData("/other", 0)]
        public void SelectedTab_FromCommandLine(string argument, int index)
        {
            Assert.Equal(index, ProgramOptions.GetSelectedTabIndex(new[] { "x.exe", argument }));
        }

        [Fact]
        public void SingleInstance_SecondLaunchForwardsTabIndex()
        {
            // A fresh GUID keeps concurrent test runs from sharing one single-instance name.
            var guid = Guid.NewGuid().ToString();
            using (var received = new ManualResetEventSlim())
            using (var first = new SingleApplicationGuard(guid, 4, null))
            using (var second = new SingleApplicationGuard(guid, 4, null))
            {
                var index = -1;
                first.ActivatedWithIndex += (sender, args) => { index = args.EventIndex; received.Set(); };
                Assert.True(first.IsFirstInstance);
                Assert.False(second.IsFirstInstance);

                // The index reaches the first instance through its event, possibly on another
                // thread, so the test waits for it.
                second.SendActivateRequest(2);
                Assert.True(received.Wait(2000));
                Assert.Equal(2, index);
            }
        }

        [Fact]
        public void SettingWrappers_RefreshRaisesOnlyOnChange()
        {
            var world = new World();
            var value = new SettingValueProvider<int>(world.Settings, "v", 1);
            var list = new SettingListManager<string>(world.Settings, "l");
            var flags = new SettingFlagsProvider(world.Settings, "l", SettingFlag.None);
            var all = new AggregatedRefreshable();
            all.SetRefreshables(value, list, flags);
            var raised = 0;
            all.Refreshed += () => raised++;

            // The first refresh counts as a change for each of the three wrappers, while the
            // second changes nothing and raises no events.
            all.Refresh();
            all.Refresh();
            Assert.Equal(3, raised);

            world.Stub.SetInt32("v", 2);
            // JSON "null" reads as an empty list, the same as the missing setting, so only the
            // value wrapper raises, taking the count from 3 to 4.
            world.Stub.SetJson("l", "null");
            value.Refresh();
            list.Refresh();
            Assert.Equal(4, raised);
            Assert.Empty(list.LoadItems());

            list.RefreshWithForcedEvent();
            Assert.Equal(5, raised);

            // The predicate is tested against existing items, and a match skips the add, so "b" is
            // dropped because "a" exists.
            list.Add("a", s => false);
            list.Add("b", s => s == "a");
            Assert.Equal(new[] { "a" }, list.LoadItems());
            // AddMultiple does no duplicate check, so the list becomes a, a, c and Remove reports
            // 2.
            list.AddMultiple(new[] { "a", "c" });
            Assert.Equal(2, list.Remove(s => s == "a"));

            // The list writes and the flag change only raise on the next Refresh, once for the
            // list and once for the flags, taking the count from 5 to 7.
            world.Stub.SetFlags("l", SettingFlag.ReadOnly);
            Assert.True(flags.IsReadOnly());
            all.Refresh();
            Assert.Equal(7, raised);
        }

        private class Counter : IRefreshable
        {
            public int Count;
            public event Action Refreshed;
            public void Refresh() => Interlocked.Increment(ref Count);
        }

        [Fact]
        public void RefreshablesManager_RefreshesOnPeriodUntilDisposed()
        {
            var world = new World();
            world.Stub.SetInt32("period", 0);
            var counter = new Counter();
            using (new RefreshablesManager(world.Settings, "period", TimeSpan.FromSeconds(1), counter))
            {
                for (var i = 0; i < 100 && counter.Count < 3; i++)
                    Thread.Sleep(20);
            }
            Thread.Sleep(500); // under Mono a callback already running may still finish after Dispose
            var count = counter.Count;
            Assert.True(count >= 3);
            // Any further count after the settle wait would mean the timer kept firing after
            // Dispose.
            Thread.Sleep(100);
            Assert.Equal(count, counter.Count);
        }

        [Fact]
        public void AsyncBatch_FailingItemReportedAndRestContinues()
        {
            var done = new List<int>();
            var progress = new List<bool>();
            var completed = new List<bool>();
            // Item 2 throws, and the batch must still run item 3.
            var batch = new AsyncBatch<int>(new[] { 1, 2, 3 }, i => { if (i == 2) throw new IOException(); done.Add(i); });
            var viewModel = new ProgressDialogViewModel(batch, new InlineExecutor(), new FakeResources());
            batch.Progress += progress.Add;
            using (var finished = new ManualResetEventSlim())
            {
                batch.Completed += canceled => { completed.Add(canceled); finished.Set(); };
                viewModel.Start();
                Assert.True(finished.Wait(5000));
            }

            Assert.Equal(new[] { 1, 3 }, done);
            // One progress flag per item, a single non-cancelled completion, and Progress still
            // reaching 1.0 despite the failure.
            Assert.Equal(new[] { false, true, false }, progress);
            Assert.Equal(new[] { false }, completed);
            Assert.True(viewModel.Error);
            Assert.Equal(1.0, viewModel.Progress, 3);
            // A batch can be started only once.
            Assert.Throws<InvalidOperationException>(() => batch.Start());
        }

        [Fact]
        public void ProgressTitle_ShowsFlooredPercent()
        {
            using (var gate = new ManualResetEventSlim())
            {
                // Item 3 blocks on the gate, holding progress at 2 of 3.
                var batch = new AsyncBatch<int>(new[] { 1, 2, 3 }, i => { if (i == 3) gate.Wait(5000); });
                var resources = new FakeResources();
                resources.Strings["AppFileControl.Progress.Title"] = "{0}";
                var viewModel = new ProgressDialogViewModel(batch, new InlineExecutor(), resources);
                viewModel.Start();
                for (var i = 0; i < 100 && viewModel.Progress < 0.6; i++)
                    Thread.Sleep(20);
                Assert.Equal(0.667, viewModel.Progress, 3);
                // 2/3 is 66.67 percent, and the title floors it to 66, not 67.
                Assert.Equal("66", viewModel.Title);
                gate.Set();
                // The gate is released before cancelling so the worker is not left waiting on a
                // disposed event.
                batch.Cancel();
            }
        }

        [Fact]
        public void DirectoryEntries_ComparedAndSortedByTypeThenName()
        {
            // Trailing and doubled separators and letter case are ignored.
            Assert.True(DirectoryPathComparer.Instance.Equals("/data/dir/", "/DATA//dir"));
            Assert.False(DirectoryPathComparer.Instance.Equals("/data/dir", "/data/dir2"));

            var dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(Path.Combine(dir, "b"));
            File.WriteAllText(Path.Combine(dir, "a.txt"), "");
            try
            {
                var entries = new DirectoryEntriesProvider(dir).GetEntries().SortByTypeAndName();
                // Directories sort before files.
                Assert.Equal(new[] { "b:Directory", "a.txt:File" }, entries.Select(e => e.DisplayName + ":" + e.Type));
            }
            finally
            {
                Directory.Delete(dir, true);
            }
        }
    }
}

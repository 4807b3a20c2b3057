using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using JalviBex.EmailScanningSettings.UI;
using JalviBex.EmailScanningSettings.UI.Model;
using JalviBex.EmailScanningSettings.UI.ViewModel;
using Xunit;

namespace JalviBex.Tests.EmailMainCorporate
{
    /// <summary>036: the spam-control toggle, the sender lists, the legacy import and the helpers, on fakes.</summary>
    public class EmailScanningTests
    {
        private readonly FakeStateProvider _state = new FakeStateProvider();
        private readonly FakeStateUpdater _stateUpdater = new FakeStateUpdater();
        private readonly FakeApplicationServices _app = new FakeApplicationServices { IsElevated = true };
        private readonly FakeErrorReporter _reporter = new FakeErrorReporter();
        private readonly FakeResourceLoader _resources = new FakeResourceLoader();
        private readonly FakeListUpdater _listUpdater = new FakeListUpdater();

        /// <summary>
        /// The two list services are null because the toggle tests never reach them.
        /// </summary>
        private MainWindowViewModel Toggle() =>
            new MainWindowViewModel(_state, _stateUpdater, null, null, _app, _reporter, _resources);

        /// <summary>
        /// "a" is created with true and "b" with false; the list tests rely on this split.
        /// </summary>
        private SenderListSettingsViewModel List() =>
            new SenderListSettingsViewModel(
                new FakeListProvider { Items = new[] { new SenderItem("a", true), new SenderItem("b", false) } },
                _listUpdater, _reporter, _resources);

        [Fact]
        public void ToggleWritesOnceWhenElevated()
        {
            var vm = Toggle();
            Assert.True(vm.IsAntispamEnabledModifiable);

            vm.IsAntispamEnabled = true;
            // Assigning the same value again writes nothing, because only changes reach the
            // updater.
            vm.IsAntispamEnabled = true;

            Assert.Equal(new[] { true }, _stateUpdater.Written);
            Assert.True(vm.IsAntispamEnabled);
            Assert.Empty(_reporter.Messages);
        }

        [Fact]
        public void ToggleKeepsValueAndReportsWhenSaveFails()
        {
            _stateUpdater.Error = new UnauthorizedAccessException("denied");
            var vm = Toggle();

            vm.IsAntispamEnabled = true;

            // After a failed save the toggle goes back to the stored false, and the message is the
            // resource text, a space, then the exception message.
            Assert.False(vm.IsAntispamEnabled);
            Assert.Equal(new[] { "SAVE: denied" }, _reporter.Messages);
        }

        [Theory]
        [InlineData(false, new string[0])]
        [InlineData(true, new[] { "RESTART: boom" })]
        public void ToggleRestartsElevatedWithoutWriting(bool restartFails, string[] messages)
        {
            // When the process is not elevated, setting the toggle restarts it elevated exactly
            // once instead of writing. The value stays false, and only a failed restart is
            // reported.
            _app.IsElevated = false;
            _app.Error = restartFails ? new InvalidOperationException("boom") : null;
            var vm = Toggle();

            vm.IsAntispamEnabled = true;

            Assert.Equal(1, _app.Restarts);
            Assert.Empty(_stateUpdater.Written);
            Assert.False(vm.IsAntispamEnabled);
            Assert.Equal(messages, _reporter.Messages);
        }

        [Fact]
        public void ReadOnlyStateLocksToggle()
        {
            _state.Value = true;
            _state.ReadOnly = true;
            var vm = Toggle();

            Assert.True(vm.IsAntispamEnabled);
            Assert.False(vm.IsAntispamEnabledModifiable);
        }

        [Fact]
        public void AddAndRemoveSaveOnlyUserEntries()
        {
            var vm = List();
            vm.SenderToAdd = "c";
            var changed = new List<string>();
            vm.PropertyChanged += (s, e) => changed.Add(e.PropertyName);

            // Input that is only whitespace cannot be added.
            Assert.False(vm.AddCommand.CanExecute("  "));
            // The input is trimmed, so " c " is saved as "c".
            vm.AddCommand.Execute(" c ");

            // Only entries created with false are saved, so "a" is never written; the saved list
            // is "b" plus the new "c".
            Assert.Equal(new[] { "b", "c" }, _listUpdater.Written.Single());
            Assert.Equal(new[] { "a", "b", "c" }, vm.Senders.Select(s => s.SenderAddressMask));
            Assert.Equal("", vm.SenderToAdd);
            Assert.Contains("SenderToAdd", changed);

            // With three entries, index 0 ("a") is locked, -1 and 3 are out of range, and only
            // index 1 ("b") can be removed.
            Assert.False(vm.RemoveCommand.CanExecute(0));
            Assert.False(vm.RemoveCommand.CanExecute(-1));
            Assert.False(vm.RemoveCommand.CanExecute(3));
            Assert.True(vm.RemoveCommand.CanExecute(1));
            vm.RemoveCommand.Execute(1);

            Assert.Equal(new[] { "c" }, _listUpdater.Written.Last());
            Assert.Equal(new[] { "a", "c" }, vm.Senders.Select(s => s.SenderAddressMask));
        }

        [Fact]
        public void FailedListSaveKeepsEntries()
        {
            var vm = List();
            _listUpdater.Error = new UnauthorizedAccessException("denied");

            vm.AddCommand.Execute("c");
            vm.RemoveCommand.Execute(1);

            // Both failed saves leave the displayed list exactly as it was.
            Assert.Equal(new[] { "a", "b" }, vm.Senders.Select(s => s.SenderAddressMask));
            Assert.Equal(new[] { "SAVE:denied", "SAVE:denied" }, _reporter.Messages);
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void LegacyFileIsImported(bool backupExists)
        {
            // The lines cover four cases: a whitelist entry, a blacklist entry with a trailing "#"
            // note that is stripped, a commented-out line that is skipped, and an unknown keyword
            // that is ignored.
            var fs = new FakeFilesystem
            {
                HasFile = true,
                HasBackup = backupExists,
                Lines = new[] { "whitelist a@b.c", "blacklist *@x.y # note", "# whitelist z", "other" },
            };
            var whitelist = new FakeListUpdater();
            var blacklist = new FakeListUpdater();

            // The constructor runs the import itself.
            new LegacyBlackWhiteListLoader(fs, whitelist, blacklist);

            Assert.Equal(new[] { "a@b.c" }, whitelist.Written.Single());
            Assert.Equal(new[] { "*@x.y" }, blacklist.Written.Single());
            string path = fs.Read.Single();
            Assert.EndsWith("bw_list.dat", path);
            // The imported file is renamed to ".bak", or to ".bak1" when ".bak" is already
            // present.
            Assert.Equal(Tuple.Create(path, path + (backupExists ? ".bak1" : ".bak")), fs.Renames.Single());
        }

        [Theory]
        [InlineData(false, false, false)]
        [InlineData(true, true, false)]
        [InlineData(true, false, true)]
        public void LegacyImportWritesNothingWithoutFileOrOnError(bool hasFile, bool failRead, bool failRename)
        {
            // The cases are no file, a failed read, and a failed rename after a good read; the
            // last case shows nothing is written unless the rename succeeds.
            var fs = new FakeFilesystem { HasFile = hasFile, FailRead = failRead, FailRename = failRename, Lines = new[] { "whitelist a" } };
            var whitelist = new FakeListUpdater();
            var blacklist = new FakeListUpdater();

            new LegacyBlackWhiteListLoader(fs, whitelist, blacklist);

            Assert.Empty(whitelist.Written);
            Assert.Empty(blacklist.Written);
        }

        [Fact]
        public void HelpersParseAndFallBack()
        {
            Assert.Equal(new[] { "a", "b" }, "[\"a\",\"b\"]".ToStringArray());
            // JSON "null" gives null rather than an empty array.
            Assert.Null("null".ToStringArray());
            Assert.Equal("►Missing.Id", new FakeResourceLoader().LoadString("Missing.Id"));

            // A unique temporary folder per run keeps real files apart; the finally block deletes
            // it again.
            string dir = Path.Combine(Path.GetTempPath(), "jb-email-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            try
            {
                var fs = new FilesystemServices();
                string file = Path.Combine(dir, "bw_list.dat");
                // Mixed "\r\n" and "\n" endings both split lines, and the trailing newline yields
                // no empty last line.
                File.WriteAllText(file, "whitelist a\r\nother\n");
                Assert.True(fs.FileExists(file));
                Assert.Equal(new[] { "whitelist a", "other" }, fs.ReadLinesFromFile(file));
                fs.RenameFile(file, file + ".bak");
                Assert.False(fs.FileExists(file));
                Assert.True(fs.FileExists(file + ".bak"));
            }
            finally
            {
                Directory.Delete(dir, true);
            }
        }
    }
}

using System.Collections.Generic;
using System.IO;
using System.Linq;
using JalviBex.Api;
using JalviBex.UI.AppFileControl;
using JalviBex.UI.AppFileControl.Model;
using JalviBex.UI.AppFileControl.ViewModel;
using Xunit;

namespace JalviBex.Tests.AppFileControl
{
    public class SettingsTabsTests
    {
        private const string Blocked = "windows.computer_security.internal.blocked_apps";
        private const string Paths = "windows.computer_security.internal.excluded_paths";
        private const string AdminPaths = "windows.scanning_exclusions.excluded_paths_by_admin";
        private const string Manual = "windows.scanning_exclusions.exclude_objects_from_manual_scanning.excluded_objects";
        private const string AccessControl = "windows.access_control.";
        private const string ProtectedPaths = AccessControl + "protected_paths.";

        [Fact]
        public void BlockedApps_ListAllowDelete()
        {
            var world = new World();
            // Entries: a plain block; reason 1 with an exploit path; reason 1 with an empty
            // exploit; and reason 7.
            world.Stub.SetJson(Blocked, @"[{""path"":""C:\\p\\a.exe"",""time"":""1""},
                {""path"":""C:\\p\\host.exe"",""time"":""2"",""details"":""{\""Reason\"":1,\""Exploit\"":\""C:\\\\p\\\\e.exe\""}""},
                {""path"":""C:\\p\\z.exe"",""time"":""3"",""details"":""{\""Reason\"":1,\""Exploit\"":\""\""}""},
                {""path"":""C:\\p\\u.exe"",""time"":""4"",""details"":""{\""Reason\"":7}""}]");
            world.Build();
            var list = world.BlockedList();

            // Reason 1 entries are listed under their exploit path, and the one with an empty
            // exploit is left out. Reason 7 maps to Unknown.
            Assert.Equal(new[] { @"C:\p\a.exe", @"C:\p\e.exe", @"C:\p\u.exe" }, list.BlockedAppDescriptions.Select(b => b.FullPath));
            Assert.Equal(AppBlockReason.Unknown, list.BlockedAppDescriptions[2].Reason);

            // Allowing needs the password, excludes the exploit path rather than the host, and
            // drops that entry, taking the list from 4 to 3.
            list.AllowBlockedApps.Execute(new List<BlockedAppDescription> { list.BlockedAppDescriptions[1] });
            Assert.True(world.Confirm.Calls.Single().usePassword);
            Assert.Equal(@"C:\p\e.exe", world.Get<ExcludedPath>(Paths).Single().Path);
            Assert.Equal(3, world.Get<BlockedAppDescription>(Blocked).Count);

            list.DeleteBlockedApps.Execute(new List<BlockedAppDescription> { list.BlockedAppDescriptions[0] });
            // Deleting removes the file through the file system service and drops its entry,
            // leaving times 3 and 4.
            Assert.Equal(new[] { @"C:\p\a.exe" }, world.Fs.Deleted);
            Assert.Equal(new[] { "3", "4" }, world.Get<BlockedAppDescription>(Blocked).Select(b => b.Time));
        }

        [Fact]
        public void BlockedApps_AdminBlocked_CannotBeAllowed()
        {
            var world = new World();
            // Entries with reason 2 cannot be allowed.
            world.Stub.SetJson(Blocked, @"[{""path"":""C:\\p\\a.exe"",""time"":""1"",""details"":""{\""Reason\"":2}""}]");
            var list = world.Build().BlockedList();
            Assert.False(list.AllowBlockedApps.CanExecute(list.BlockedAppDescriptions.ToList()));
        }

        /// <summary>
        /// "abc" appears both as an admin path and as a deepguard application hash. The manual-scan
        /// object has no _enabled flag set yet.
        /// </summary>
        private static World Exclusions()
        {
            var world = new World();
            world.Stub.SetJson(Paths, @"[{""path"":""C:\\u"",""type"":""file""}]");
            world.Stub.SetJson("windows.computer_security.internal.excluded_apps", @"[{""name"":""App1"",""type"":""Spyware""}]");
            world.Stub.SetJson(AdminPaths, @"[""abc"",""C:\\admin""]");
            world.Stub.SetJson("windows.realtime_scanning.deepguard.applications", @"[{""sha1_hash"":""abc""}]");
            world.Stub.SetJson(Manual, @"[{""object"":""C:\\m""}]");
            return world.Build();
        }

        [Fact]
        public void Exclusions_ListFollowsHideReadOnlyAndEnabledRules()
        {
            var world = Exclusions();
            var items = world.Excluded.LoadItems();
            // "abc" is not listed, admin paths come first, and the manual-scan object stays hidden
            // until its _enabled flag is set.
            Assert.Equal(new[] { @"C:\admin:PathByAdmin", @"C:\u:Path", "App1:App" }, items.Select(i => i.Item + ":" + i.Type));

            world.Stub.SetBool(Manual + "_enabled", true);
            Assert.Contains(world.Excluded.LoadItems(), i => i.Type == ExcludedItemType.PathByAdminManual && i.Item == @"C:\m");

            world.Stub.SetBool("windows.scanning_exclusions.hide_exclusions", true);
            Assert.Equal(2, world.Excluded.LoadItems().Count);

            world.Stub.SetBool("windows.scanning_exclusions.hide_exclusions", false);
            // With admin paths read-only, only admin-controllable items are listed and adding is
            // disabled.
            world.Stub.SetFlags(AdminPaths, SettingFlag.ReadOnly);
            Assert.All(world.Excluded.LoadItems(), i => Assert.True(i.Type.IsAdminControllable()));
            Assert.False(world.ExcludedList().AddExcludedItem.CanExecute(null));
        }

        [Fact]
        public void Exclusions_AddConvertsNetworkPathAndSkipsDuplicate_RemoveOnlyUserItems()
        {
            var world = Exclusions();
            var list = world.ExcludedList();
            world.Input.Input = @"c:\U";
            list.AddExcludedItem.Execute(null);
            world.Fs.Drive = DriveType.Network;
            world.Input.Input = @"Z:\s\x";
            list.AddExcludedItem.Execute(null);
            Assert.Equal(new[] { @"C:\u", @"\\srv\share\s\x" }, world.Get<ExcludedPath>(Paths).Select(p => p.Path));

            var user = list.ExcludedItems.Where(i => i.Type == ExcludedItemType.Path).ToList();
            Assert.True(list.RemoveExcludedItems.CanExecute(user));
            // The first listed item is the admin path, which cannot be removed.
            Assert.False(list.RemoveExcludedItems.CanExecute(list.ExcludedItems.Take(1).ToList()));
            list.RemoveExcludedItems.Execute(user);
            Assert.Equal(new[] { @"\\srv\share\s\x" }, world.Get<ExcludedPath>(Paths).Select(p => p.Path));
        }

        private static (World, ProtectedFolderSettings, ProtectedFolderListViewModel) Protected(SettingFlag autoDiscovery, SettingFlag adminPaths)
        {
            var world = new World();
            // internal.protected_paths is the effective list, built from the defaults plus user
            // and admin additions, minus user exclusions of defaults.
            world.Stub.SetJson(AccessControl + "internal.protected_paths", @"[""/u"",""/def"",""/adm""]");
            world.Stub.SetJson(AccessControl + "internal.protected_path_defaults", @"[""/def"",""/def2""]");
            world.Stub.SetJson(ProtectedPaths + "add_paths", @"[""/u""]");
            world.Stub.SetJson(ProtectedPaths + "add_paths_by_admin", @"[""/adm""]");
            world.Stub.SetJson(ProtectedPaths + "exclude_paths", @"[""/def2""]");
            world.Stub.SetFlags(ProtectedPaths + "auto_discovery_enabled", autoDiscovery);
            world.Stub.SetFlags(ProtectedPaths + "add_paths_by_admin", adminPaths);
            world.Stub.SetBool(AccessControl + "enabled", true);
            var settings = new ProtectedFolderSettings(world.Settings, world.Input);
            var list = new ProtectedFolderListViewModel(new ProtectedFolderManager(settings), new ProtectedFolderValidator(world.Settings, world.Fs),
                new ProtectedFoldersEnablingSettings(world.Settings), world.Input, new ProtectedFoldersDialogServices(world.Confirm, world.Resources),
                world.Fs, world.Ui, world.Progress);
            return (world, settings, list);
        }

        [Theory]
        [InlineData(SettingFlag.ReadOnly, SettingFlag.CanModify, "/def")]
        [InlineData(SettingFlag.CanModify, SettingFlag.ReadOnly, "/adm")]
        public void ProtectedFolders_LockFollowsPolicyFlags(SettingFlag autoDiscovery, SettingFlag adminPaths, string locked)
        {
            var (_, _, list) = Protected(autoDiscovery, adminPaths);
            Assert.Equal(new[] { locked }, list.ProtectedFolders.Where(f => f.IsAdminControllable).Select(f => f.FullPath));
        }

        [Fact]
        public void ProtectedFolders_ProtectUnprotectRestoreAndAdd()
        {
            var (world, settings, list) = Protected(SettingFlag.CanModify, SettingFlag.CanModify);
            var manager = new ProtectedFolderManager(settings);
            // Protecting an excluded default removes its exclusion, while protecting a new folder
            // appends it to add_paths.
            manager.ProtectFolder("/def2");
            manager.ProtectFolder("/new");
            Assert.Empty(world.Get<string>(ProtectedPaths + "exclude_paths"));
            Assert.Equal(new[] { "/u", "/new" }, world.Get<string>(ProtectedPaths + "add_paths"));

            // The first two folders are "/u" and "/def". Unprotecting a user folder removes it
            // from add_paths, and unprotecting a default adds an exclusion.
            list.RemoveProtectedFoldersCommand.Execute(list.ProtectedFolders.Take(2).ToList());
            Assert.Equal(new[] { "/new" }, world.Get<string>(ProtectedPaths + "add_paths"));
            Assert.Equal(new[] { "/def" }, world.Get<string>(ProtectedPaths + "exclude_paths"));

            world.Input.Input = @"\\srv\share";
            list.AddProtectedFolderCommand.Execute(null);
            Assert.Equal(new[] { "/new", @"\\srv\share" }, world.Get<string>(ProtectedPaths + "add_paths"));

            Assert.True(list.RestoreDefaultsCommand.CanExecute(null));
            // Restoring defaults empties add_paths and resets exclude_paths through the settings
            // restorer.
            list.RestoreDefaultsCommand.Execute(null);
            Assert.Empty(world.Get<string>(ProtectedPaths + "add_paths"));
            Assert.Equal(new[] { ProtectedPaths + "exclude_paths" }, world.Input.Restored);
        }

        [Theory]
        [InlineData(true, false, false, true)]
        [InlineData(false, true, true, true)]
        [InlineData(false, true, false, false)]
        public void ProtectedFolders_EnabledByAccessControlOrBothEngines(bool accessControl, bool deepGuard, bool behaviorBlocking, bool enabled)
        {
            var world = new World();
            world.Stub.SetBool(AccessControl + "enabled", accessControl);
            world.Stub.SetBool("windows.realtime_scanning.deepguard.deepguard_enabled", deepGuard);
            world.Stub.SetBool("windows.advanced_behavior_blocking.enabled", behaviorBlocking);
            world.Stub.SetFlags(ProtectedPaths + "auto_discovery_enabled", SettingFlag.CanModify);
            world.Stub.SetFlags(ProtectedPaths + "add_paths_by_admin", SettingFlag.CanModify);
            var list = new ProtectedFolderListViewModel(new ProtectedFolderManager(new ProtectedFolderSettings(world.Settings, world.Input)),
                null, new ProtectedFoldersEnablingSettings(world.Settings), world.Input, null, world.Fs, world.Ui, world.Progress);
            Assert.Equal(enabled, list.AreProtectedFoldersEnabled);
        }

        [Fact]
        public void Vaults_ListEnabledVaultsWhileAccessControlIsOn()
        {
            var world = new World();
            var dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(dir);
            try
            {
                // Only the enabled vault is listed, and only while access control is activated.
                world.Stub.SetJson(AccessControl + "vaults", "[{\"enabled\":true,\"id\":1,\"paths\":[\"" + dir + "/v1\"]},{\"enabled\":false,\"id\":2,\"paths\":[\"" + dir + "/v2\"]}]");
                world.Stub.SetBool(AccessControl + "activated", true);
                world.Stub.SetBool(AccessControl + "enabled", true);
                using (var vaults = new DataGuardVaultsViewModel(world.Settings))
                    Assert.Equal(1, vaults.Vaults.Single().Id);

                world.Stub.SetBool(AccessControl + "activated", false);
                using (var vaults = new DataGuardVaultsViewModel(world.Settings))
                    Assert.Empty(vaults.Vaults);
            }
            finally
            {
                Directory.Delete(dir, true);
            }
        }
    }
}

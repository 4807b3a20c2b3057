using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using JalviBex.Api;
using JalviBex.UI.AppFileControl;
using JalviBex.UI.AppFileControl.Model;
using JalviBex.UI.AppFileControl.ViewModel;
using Xunit;

namespace JalviBex.Tests.AppFileControl
{
    public class QuarantineTests
    {
        /// <summary>
        /// Setting keys the managers write; the tests read them back through World.Get.
        /// </summary>
        private const string Blocked = "windows.computer_security.internal.blocked_apps";
        private const string Paths = "windows.computer_security.internal.excluded_paths";
        private const string Apps = "windows.computer_security.internal.excluded_apps";

        [Fact]
        public void List_LoadsItems_EmptyOnApiError_ReloadsWhenStampChanges()
        {
            var world = new World().Build();
            world.Api.Items.AddRange(new[] { World.Item(1, @"C:\d\a.exe"), World.Item(2, @"C:\d\b.exe") });
            Assert.Equal(2, world.QuarantineList().QuarantineItems.Count);

            world.Api.Fail = true;
            // An API failure yields an empty list rather than an exception.
            Assert.Empty(world.QuarantineList().QuarantineItems);

            var calls = world.Api.ListCalls;
            // Changing the update stamp and refreshing the settings makes the view model list
            // items again.
            world.Stub.SetInt64("status.windows.quarantine_updated", 5);
            world.QuarantineSettings.Refresh();
            Assert.True(world.Api.ListCalls > calls);
        }

        [Fact]
        public void Restore_ExcludesPathsAndApp_DropsBlockedEntry_RestoresWithPassword()
        {
            var world = new World();
            // Seeded before Build so the blocked-app manager loads this entry.
            world.Stub.SetJson(Blocked, @"[{""path"":""C:\\d\\a.exe"",""time"":""1""}]");
            world.Build();
            // The sub-items are a file and a registry key. Only the file path ends up excluded.
            var item = World.Item(3, @"C:\d\a.exe", "Spyware", false, @"C:\d\b.dll", @"HKLM\x");

            world.QuarantineList().AllowQuarantineItems.Execute(new List<QuarantineItem> { item });

            Assert.Equal(new[] { "restore 3 7" }, world.Api.Calls);
            Assert.Equal(new[] { @"C:\d\a.exe", @"C:\d\b.dll" }, world.Get<ExcludedPath>(Paths).Select(p => p.Path));
            // The excluded app is taken from the item's name and type.
            Assert.Equal(new ExcludedApp("Mal.3", "Spyware"), world.Get<ExcludedApp>(Apps).Single());
            Assert.Empty(world.Get<BlockedAppDescription>(Blocked));
            Assert.True(world.Confirm.Calls.Single().usePassword);
        }

        [Fact]
        public void Restore_ApiFailure_RollsBackOwnExclusions_ReportsWithoutPassword()
        {
            var world = new World().Build();
            // A failed restore removes the exclusions it added. The failure report is
            // non-cancellable and asks for no password.
            world.Api.Fail = true;
            var item = World.Item(3, @"C:\d\a.exe", "Spyware", false, @"C:\d\b.dll");

            world.QuarantineList().AllowQuarantineItems.Execute(new List<QuarantineItem> { item });

            Assert.Empty(world.Get<ExcludedPath>(Paths));
            Assert.Empty(world.Get<ExcludedApp>(Apps));
            var report = world.Confirm.Calls.Last();
            Assert.False(report.cancellable);
            Assert.False(report.usePassword);
        }

        [Fact]
        public void Restore_PendingReboot_OnlyNotice_ReleasingOff_Disabled()
        {
            var world = new World().Build();
            var list = world.QuarantineList();
            // A pending-reboot item in the selection produces only a non-cancellable notice, and
            // nothing is restored, not even the other item.
            list.AllowQuarantineItems.Execute(new List<QuarantineItem> { World.Item(1, "x", pendingReboot: true), World.Item(2, "y") });
            Assert.False(world.Confirm.Calls.Single().cancellable);
            Assert.Empty(world.Api.Calls);

            Assert.True(list.AllowQuarantineItems.CanExecute(new List<QuarantineItem> { World.Item(2, "y") }));
            // Turning off allow_releasing disables the command.
            world.Stub.SetBool("windows.quarantine.allow_releasing", false);
            Assert.False(list.AllowQuarantineItems.CanExecute(new List<QuarantineItem> { World.Item(2, "y") }));
        }

        [Fact]
        public void Restore_ReadOnlyExclusions_OnlyAnAdminExcludedFileCanBeAllowed()
        {
            var world = new World();
            // With admin paths read-only, only an item whose path is already on the admin list can
            // be allowed.
            world.Stub.SetJson("windows.scanning_exclusions.excluded_paths_by_admin", @"[""C:\\d\\a.exe""]");
            world.Stub.SetFlags("windows.scanning_exclusions.excluded_paths_by_admin", SettingFlag.ReadOnly);
            var list = world.Build().QuarantineList();

            Assert.True(list.AllowQuarantineItems.CanExecute(new List<QuarantineItem> { World.Item(1, @"C:\d\a.exe") }));
            Assert.False(list.AllowQuarantineItems.CanExecute(new List<QuarantineItem> { World.Item(2, @"C:\d\b.exe") }));
        }

        [Fact]
        public void Restore_OverwriteDeclined_RestoresOnlyMissingTargets()
        {
            var world = new World().Build();
            world.Fs.Files.Add(@"C:\d\a.exe");
            // The first answer confirms the restore and the second declines overwriting the
            // existing a.exe, so only b.exe is restored.
            world.Confirm.Answers.Enqueue(true);
            world.Confirm.Answers.Enqueue(false);

            world.QuarantineList().AllowQuarantineItems.Execute(new List<QuarantineItem> { World.Item(1, @"C:\d\a.exe"), World.Item(2, @"C:\d\b.exe") });

            Assert.Equal(new[] { "restore 2 7" }, world.Api.Calls);
        }

        [Theory]
        [InlineData(true, false, "delete 4", false)]
        [InlineData(true, true, "delete 4", true)]
        [InlineData(false, false, null, false)]
        public void Delete_ConfirmedDeletes_FailureReported(bool answer, bool fail, string call, bool reported)
        {
            var world = new World().Build();
            world.Api.Fail = fail;
            world.Confirm.Answers.Enqueue(answer);

            world.QuarantineList().DeleteQuarantineItems.Execute(new List<QuarantineItem> { World.Item(4, "x") });

            Assert.Equal(call == null ? new string[0] : new[] { call }, world.Api.Calls);
            Assert.Equal(reported ? 2 : 1, world.Confirm.Calls.Count);
        }

        [Fact]
        public void Lookup_OpensInfectionDetailsLinkOrFallback()
        {
            var world = new World().Build();
            var list = world.QuarantineList();
            // Before the link resource exists, the fallback search URL is used with the given
            // name. Afterwards the item's name is appended to the resource.
            list.BrowseThisQuarantineItem.Execute("Trojan.X");
            world.Resources.Strings["Product.Links.InfectionDetails"] = "https://details.example/?q=";
            list.BrowseQuarantineItems.Execute(new List<QuarantineItem> { World.Item(9, "x") });

            Assert.Equal(new[] { "https://threat-descriptions.example/cgi-bin/search.cgi?search=Trojan.X", "https://details.example/?q=Mal.9" },
                world.Input.Launched);
        }

        /// <summary>
        /// Captures telemetry events instead of sending them.
        /// </summary>
        private class TelemetryResultPage : ItemSubmissionResultPageViewModel
        {
            public readonly List<(string, string, DatapipelineErrorData)> Sent = new List<(string, string, DatapipelineErrorData)>();
            public TelemetryResultPage(IResourceLoader loader, ItemSubmissionInfo info) : base(loader, info) { }

            protected override void DatapipelineApiApplicationAction(string actionId, string context, DatapipelineErrorData error, uint flags) =>
                Sent.Add((actionId, context, error));
        }

        private class Submitter : IQuarantineItemManager
        {
            public Exception Error;
            public SubmissionResult SubmitItem(int id, string email, string comments) =>
                Error != null ? throw Error : new SubmissionResult("t", true);
        }

        private static (ItemSubmissionDialogViewModel, TelemetryResultPage) Dialog(Submitter submitter, ItemSubmissionInfo info)
        {
            var loader = new FakeResources();
            var result = new TelemetryResultPage(loader, info);
            return (new ItemSubmissionDialogViewModel(submitter, new ItemSubmissionInfoPageViewModel(info, loader), result, loader, info), result);
        }

        private static void Report(ItemSubmissionDialogViewModel dialog)
        {
            // Without a context the submission's continuation runs on the pool, not on xunit's context.
            var context = SynchronizationContext.Current;
            SynchronizationContext.SetSynchronizationContext(null);
            dialog.ReportCommand.Execute(null);
            // The previous context is restored so later tests run on xunit's context again.
            SynchronizationContext.SetSynchronizationContext(context);
            // Polls for up to about 5 seconds for the results phase.
            for (var i = 0; i < 100 && dialog.ItemSubmissionPhase != ItemSubmissionPhase.PresentingResults; i++)
                Thread.Sleep(50);
            Assert.Equal(ItemSubmissionPhase.PresentingResults, dialog.ItemSubmissionPhase);
        }

        [Fact]
        public void Submit_ReportsResultAndTelemetry()
        {
            var (dialog, result) = Dialog(new Submitter(), new ItemSubmissionInfo(5));
            Report(dialog);
            Assert.Equal(SubmitStatus.SuccessClean, result.SubmitResult);
            // A success sends the status as JSON and no error data.
            Assert.Equal(("sample_submitted_event", @"{""status"":""success_clean""}", (DatapipelineErrorData)null), result.Sent.Single());

            (dialog, result) = Dialog(new Submitter { Error = new ScanApiException(ScanApiError.CannotLoadDll) }, new ItemSubmissionInfo(5));
            Report(dialog);
            Assert.Equal(SubmitStatus.Failed, result.SubmitResult);
            // On failure the reason is fixed and the code is the ScanApiError name.
            var error = result.Sent.Single().Item3;
            Assert.Equal("sample_submit_failed", error.reason);
            Assert.Equal("CannotLoadDll", error.code);
        }

        [Fact]
        public void Submit_EmailRulesAndCancel()
        {
            var info = new ItemSubmissionInfo(5);
            var (dialog, _) = Dialog(new Submitter(), info);
            // An invalid address blocks reporting and an empty one is allowed. Surrounding spaces
            // are trimmed into the shared info.
            dialog.InfoPageViewModel.EmailAddress = "bad@";
            Assert.False(dialog.ReportCommand.CanExecute(null));
            dialog.InfoPageViewModel.EmailAddress = "";
            Assert.True(dialog.ReportCommand.CanExecute(null));
            dialog.InfoPageViewModel.EmailAddress = " a@b.example ";
            Assert.True(dialog.ReportCommand.CanExecute(null));
            Assert.Equal("a@b.example", info.EmailAddress);

            var cancelled = false;
            dialog.Cancelled += () => cancelled = true;
            dialog.CancelCommand.Execute(null);
            Assert.True(cancelled);
        }

        [Fact]
        public void Password_ChecksSaltedHash()
        {
            var world = new World().Build();
            var password = new QuarantineConfirmationPassword(world.Resources, world.QuarantineSettings);
            Assert.False(password.HasPassword);

            // The stored value is uppercase hex SHA-256 of the password plus the salt, followed by
            // the 64-character salt.
            var salt = new string('s', 64);
            using (var sha = SHA256.Create())
            {
                var hash = BitConverter.ToString(sha.ComputeHash(Encoding.UTF8.GetBytes("pw" + salt))).Replace("-", "");
                world.Stub.SetString("windows.quarantine.releasing_password", hash + salt);
            }
            Assert.True(password.HasPassword);
            Assert.True(password.CheckPassword("pw"));
            Assert.False(password.CheckPassword("other"));

            // This stored value, which does not follow the hash-plus-salt layout, accepts the
            // empty password and rejects "pw".
            world.Stub.SetString("windows.quarantine.releasing_password", new string('a', 100));
            Assert.True(password.CheckPassword(""));
            Assert.False(password.CheckPassword("pw"));
        }
    }
}

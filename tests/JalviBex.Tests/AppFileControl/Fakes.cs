using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using JalviBex.Api;
using JalviBex.Api.Stub;
using JalviBex.UI.AppFileControl;
using JalviBex.UI.AppFileControl.Helpers;
using JalviBex.UI.AppFileControl.Model;
using JalviBex.UI.AppFileControl.ViewModel;
using Xunit;

namespace JalviBex.Tests.AppFileControl
{
    /// <summary>
    /// Records each action call, and when Fail is set throws ScanApiException from listing and from
    /// every action, so tests can see both attempts and failures.
    /// </summary>
    internal class FakeQuarantineApi : IQuarantineApi
    {
        public List<QuarantineItem> Items = new List<QuarantineItem>();
        public bool Fail;
        public int ListCalls;
        public List<string> Calls = new List<string>();
        public SubmissionResult Submission;

        public IReadOnlyCollection<QuarantineItem> ListItems()
        {
            ListCalls++;
            if (Fail) throw new ScanApiException(ScanApiError.Error);
            return Items;
        }

        public void DeleteItem(int id) { Record($"delete {id}"); }
        public void RestoreItem(int id, int typeSPApi) { Record($"restore {id} {typeSPApi}"); }
        public SubmissionResult SubmitItem(int id, string email, string comments) { Record($"submit {id}"); return Submission; }
        public uint GetQuarantineItemSize(uint id, int subitemIndex) => 0;
        public ExtractQuarantineItemStatus ExtractQuarantineItemToMmf(uint id, uint objectHandle, uint objectSize, int subitemIndex) => ExtractQuarantineItemStatus.Failed;

        private void Record(string call)
        {
            // Locked because batch items run off the test thread while the test may read Calls.
            lock (Calls) Calls.Add(call);
            // The call is recorded before the throw, so failed attempts still show up in Calls.
            if (Fail) throw new ScanApiException(ScanApiError.Error);
        }
    }

    internal class FakeConfirmation : IConfirmationRequester
    {
        /// <summary>
        /// Once the queue is empty every request is answered yes, so tests only enqueue the answers
        /// they need to vary.
        /// </summary>
        public readonly Queue<bool> Answers = new Queue<bool>();
        public readonly List<(bool cancellable, string header, bool usePassword)> Calls = new List<(bool, string, bool)>();

        public bool RequestConfirmation(bool allowCancellation, ConfirmationSeverity severity, string headerText, string bodyText,
            string itemsText, string footerText, bool usePassword)
        {
            Calls.Add((allowCancellation, headerText, usePassword));
            return Answers.Count == 0 || Answers.Dequeue();
        }
    }

    internal class FakeProgressDialog : IProgressDialog
    {
        /// <summary>
        /// Runs the batch to completion before returning. Any item reporting an error makes the
        /// result false, and the test fails if completion takes more than 5 seconds.
        /// </summary>
        public bool RunAsyncBatch(IAsyncBatch batch)
        {
            var result = true;
            using (var done = new ManualResetEventSlim())
            {
                // Progress carries one error flag per item, as PlumbingTests shows: false, true,
                // false for a failing middle item.
                batch.Progress += error => { if (error) result = false; };
                batch.Completed += _ => done.Set();
                batch.Start();
                Assert.True(done.Wait(5000));
            }
            return result;
        }
    }

    internal class InlineExecutor : IUiActionExecutor
    {
        /// <summary>
        /// Runs UI actions inline, so view model changes are visible as soon as a command returns.
        /// </summary>
        public void ExecuteAsync(Action action) => action();
    }

    internal class FakeResources : IResourceLoader
    {
        public readonly Dictionary<string, string> Strings = new Dictionary<string, string>();
        public bool TryLoadString(string id, out string value) => Strings.TryGetValue(id, out value);
        public bool LoadActivationFlag(string id) => false;
    }

    internal class FakeFileSystem : IFileSystemServices
    {
        public readonly HashSet<string> Files = new HashSet<string>();
        public readonly List<string> Deleted = new List<string>();
        public DriveType Drive = DriveType.Fixed;
        /// <summary>
        /// Only records the path; Files is unchanged, so FileExists still reports a deleted file.
        /// </summary>
        public void DeleteFile(string filePath) => Deleted.Add(filePath);
        public bool DirectoryExists(string directoryPath) => true;
        public bool FileExists(string filePath) => Files.Contains(filePath);
        public DriveType GetDriveTypeFromDirectoryPath(string directoryPath) => Drive;
    }

    internal class FakeInput : IUserInputStringRequester, IUriLauncher, ILocalToUncPathConverter, ISettingsRestorer
    {
        public string Input;
        public readonly List<string> Launched = new List<string>();
        public readonly List<string> Restored = new List<string>();
        /// <summary>
        /// A null Input acts as the user cancelling the prompt.
        /// </summary>
        public bool RequestString(out string inputString) { inputString = Input; return Input != null; }
        public void Launch(string uri) => Launched.Add(uri);
        /// <summary>
        /// Replaces the two-character drive prefix with a fixed share, for example "Z:\s\x" becomes
        /// "\\srv\share\s\x". Input must be at least two characters long.
        /// </summary>
        public string Convert(string localPath) => @"\\srv\share" + localPath.Substring(2);
        public void RestoreDefaultValue(string settingName) => Restored.Add(settingName);
    }

    /// <summary>
    /// The object graph of MainWindow.ConstructViewModel over the settings stub and the fakes.
    /// </summary>
    internal class World
    {
        public readonly SettingsProviderStub Stub = new SettingsProviderStub();
        public readonly ISettings Settings;
        public readonly FakeQuarantineApi Api = new FakeQuarantineApi();
        public readonly FakeConfirmation Confirm = new FakeConfirmation();
        public readonly FakeResources Resources = new FakeResources();
        public readonly FakeFileSystem Fs = new FakeFileSystem();
        public readonly FakeInput Input = new FakeInput();
        public readonly FakeProgressDialog Progress = new FakeProgressDialog();
        public readonly InlineExecutor Ui = new InlineExecutor();

        public World()
        {
            Settings = new CachingSettingsApi(new SettingsApi(Stub), true);
        }

        public BlockedAppsSettings BlockedSettings;
        public ExclusionsSettings ExclusionSettings;
        public QuarantineSettings QuarantineSettings;
        public ExcludedItemManager Excluded;
        public BlockedAppManager Blocked;
        public QuarantineItemManager Quarantine;

        /// <summary>
        /// Kept apart from the constructor so tests can seed the stub before the settings wrappers
        /// and managers are built and read it.
        /// </summary>
        public World Build()
        {
            BlockedSettings = new BlockedAppsSettings(Settings);
            ExclusionSettings = new ExclusionsSettings(Settings);
            QuarantineSettings = new QuarantineSettings(Settings);
            Excluded = new ExcludedItemManager(ExclusionSettings, Fs, Input);
            Blocked = new BlockedAppManager(BlockedSettings, Excluded, Fs);
            Quarantine = new QuarantineItemManager(Api, Excluded, Blocked);
            return this;
        }

        public QuarantineItemListViewModel QuarantineList()
        {
            var password = new QuarantineConfirmationPassword(Resources, QuarantineSettings);
            var services = new QuarantineDialogServices(Confirm, Resources, password, Fs);
            return new QuarantineItemListViewModel(Quarantine, QuarantineSettings, services, null, Ui, Resources, Input, Progress, Excluded);
        }

        public BlockedAppListViewModel BlockedList() =>
            new BlockedAppListViewModel(Blocked, new BlockedAppsDialogServices(Confirm, Resources), Ui, QuarantineSettings, Progress);

        public ExcludedListViewModel ExcludedList() => new ExcludedListViewModel(Excluded, Input, Ui, Progress);

        /// <summary>
        /// A setting that is not present reads back as an empty list.
        /// </summary>
        public List<T> Get<T>(string name) => Settings.GetValue(name, new List<T>());

        /// <summary>
        /// Every item gets 7 as its second argument, which shows up as "restore &lt;id&gt; 7" in
        /// the API calls. Its name is "Mal." plus the id.
        /// </summary>
        public static QuarantineItem Item(int id, string path, string type = "Trojan", bool pendingReboot = false, params string[] subItems) =>
            new QuarantineItem(id, 7, path, path, "Mal." + id, type, pendingReboot, subItems);
    }
}

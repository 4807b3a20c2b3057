using System;
using System.Collections.Generic;
using JalviBex.EmailScanningSettings.UI;
using JalviBex.EmailScanningSettings.UI.Model;

namespace JalviBex.Tests.EmailMainCorporate
{
    /// <summary>Fakes of 036's interfaces for the view models and the legacy import.</summary>
    internal sealed class FakeStateProvider : IAntispamEnabledStateProvider
    {
        public bool Value;
        public bool ReadOnly;
        public bool GetAntispamEnabledState() => Value;
        public bool IsAntispamEnabledStateReadOnly() => ReadOnly;
    }

    /// <summary>
    /// The updater records each written value; when Error is set it throws before recording, so a
    /// failed save leaves Written unchanged.
    /// </summary>
    internal sealed class FakeStateUpdater : IAntispamEnabledStateUpdater
    {
        public readonly List<bool> Written = new List<bool>();
        public Exception Error;

        public void SetAntispamEnabledState(bool isEnabled)
        {
            if (Error != null) throw Error;
            Written.Add(isEnabled);
        }
    }

    internal sealed class FakeApplicationServices : IApplicationServices
    {
        public bool IsElevated { get; set; }
        public int Restarts;
        public Exception Error;

        public void RestartSelfWithElevation()
        {
            // The restart is counted before the throw, so a failed restart still counts as one
            // attempt.
            Restarts++;
            if (Error != null) throw Error;
        }
    }

    internal sealed class FakeErrorReporter : IErrorReporter
    {
        public readonly List<string> Messages = new List<string>();
        public void ReportError(string message) => Messages.Add(message);
    }

    internal sealed class FakeResourceLoader : IResourceLoader
    {
        /// <summary>
        /// Neither format has a trailing space, yet the toggle reports "SAVE: denied" and the list
        /// reports "SAVE:denied", so each caller adds its own spacing.
        /// </summary>
        public readonly Dictionary<string, string> Strings = new Dictionary<string, string>
        {
            ["EmailScanningSettings.SaveError"] = "SAVE:",
            ["EmailScanningSettings.RestartError"] = "RESTART:",
        };

        /// <summary>
        /// An unknown id returns false; LoadString then falls back to "►" plus the id.
        /// </summary>
        public bool TryLoadString(string resourceId, out string result) => Strings.TryGetValue(resourceId, out result);
    }

    internal sealed class FakeListProvider : IEmailSenderListProvider
    {
        public SenderItem[] Items = new SenderItem[0];
        public SenderItem[] GetSenders() => Items;
    }

    internal sealed class FakeListUpdater : IEmailSenderListUpdater
    {
        public readonly List<string[]> Written = new List<string[]>();
        public Exception Error;

        public void SetSenders(string[] senders)
        {
            if (Error != null) throw Error;
            Written.Add(senders);
        }
    }

    internal sealed class FakeFilesystem : IFilesystemServices
    {
        public bool HasFile;
        public bool HasBackup;
        public string[] Lines = new string[0];
        public bool FailRead;
        public bool FailRename;
        public readonly List<Tuple<string, string>> Renames = new List<Tuple<string, string>>();
        public readonly List<string> Read = new List<string>();

        /// <summary>
        /// A path ending in ".bak" reports HasBackup and one ending in ".dat" reports HasFile; any
        /// other path, ".bak1" included, does not exist.
        /// </summary>
        public bool FileExists(string path) => path.EndsWith(".bak") ? HasBackup : path.EndsWith(".dat") && HasFile;

        public void RenameFile(string source, string destination)
        {
            // Both fail flags throw before recording, so a failed rename or read never shows up in
            // Renames or Read.
            if (FailRename) throw new UnauthorizedAccessException("denied");
            Renames.Add(Tuple.Create(source, destination));
        }

        public string[] ReadLinesFromFile(string path)
        {
            if (FailRead) throw new UnauthorizedAccessException("denied");
            Read.Add(path);
            return Lines;
        }
    }
}

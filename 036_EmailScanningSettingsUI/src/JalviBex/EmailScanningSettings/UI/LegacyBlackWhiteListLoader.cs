/*
 * Migrates an older whitelist and blacklist file into the current user's sender list settings as
 * soon as the object is constructed. It reads lines starting with "whitelist " or "blacklist ",
 * strips any trailing '#' comment and the surrounding whitespace, and renames the file to a
 * backup. Only then does it hand each list to its updater. An absent file does nothing, and any
 * exception is logged, so migration errors never leave the constructor.
 */
using System;
using System.IO;
using System.Linq;
using JetBrains.Annotations;
using NLog;

namespace JalviBex.EmailScanningSettings.UI
{
    [UsedImplicitly]
    internal class LegacyBlackWhiteListLoader
    {
        private const string WhitelistEntryPrefix = "whitelist ";
        private const string BlacklistEntryPrefix = "blacklist ";
        private const char CommentSymbol = '#';

        private readonly IFilesystemServices _filesystemServices;
        private readonly IEmailSenderListUpdater _whitelistUpdater;
        private readonly IEmailSenderListUpdater _blacklistUpdater;
        private readonly Logger _logger = LogManager.GetCurrentClassLogger();

        public LegacyBlackWhiteListLoader(IFilesystemServices filesystemServices,
            IEmailSenderListUpdater whitelistUpdater, IEmailSenderListUpdater blacklistUpdater)
        {
            _filesystemServices = filesystemServices;
            _whitelistUpdater = whitelistUpdater;
            _blacklistUpdater = blacklistUpdater;
            LoadBlackWhiteListsOnce();
        }

        private void LoadBlackWhiteListsOnce()
        {
            try
            {
                string blackWhiteListFilePath = GetBlackWhiteListFilePath();
                // With no legacy file there is nothing to migrate, which also holds on every run
                // after a successful rename.
                if (!_filesystemServices.FileExists(blackWhiteListFilePath)) return;

                string[] blackWhiteListEntries =
                    _filesystemServices.ReadLinesFromFile(blackWhiteListFilePath);
                string[] whitelistMasksToMigrate =
                    FilterEntriesByPrefix(blackWhiteListEntries, WhitelistEntryPrefix);
                string[] blacklistMasksToMigrate =
                    FilterEntriesByPrefix(blackWhiteListEntries, BlacklistEntryPrefix);

                // The file is moved aside before the lists are written, so a later run will not
                // migrate it again even if a write below throws; such a failure only reaches the
                // log.
                RemoveBlackWhiteList(blackWhiteListFilePath);

                _whitelistUpdater.SetSenders(whitelistMasksToMigrate);
                _blacklistUpdater.SetSenders(blacklistMasksToMigrate);

                _logger.Info(string.Format(
                    "Loaded {0} whitelist and {1} blacklist senders from legacy config", whitelistMasksToMigrate.Length,
                    blacklistMasksToMigrate.Length));
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "Failed to load legacy blackwhitelist config.");
            }
        }

        private string[] FilterEntriesByPrefix(string[] blackWhiteListEntries, string entryPrefix)
        {
            return blackWhiteListEntries
                .Where(line => line.StartsWith(entryPrefix))
                .Select(entry => ExtractAddressMask(entry))
                .ToArray();
        }

        private string ExtractAddressMask(string whitelistEntry)
        {
            int commentIndex = whitelistEntry.IndexOf(CommentSymbol);
            int addressLength = commentIndex != -1
                ? commentIndex - WhitelistEntryPrefix.Length
                : whitelistEntry.Length - WhitelistEntryPrefix.Length;
            return whitelistEntry.Substring(WhitelistEntryPrefix.Length, addressLength).Trim();
        }

        private void RemoveBlackWhiteList(string blackWhiteListFilePath)
        {
            string backupFilePath = blackWhiteListFilePath + ".bak";

            // An existing backup is never overwritten. In that case the legacy file is moved to the
            // next free numbered backup name.
            int backupIndex = 1;
            while (_filesystemServices.FileExists(backupFilePath))
                backupFilePath = blackWhiteListFilePath + ".bak" + backupIndex++;
            _filesystemServices.RenameFile(blackWhiteListFilePath, backupFilePath);
        }

        private string GetBlackWhiteListFilePath()
        {
            // Resolves to the Spam Control folder under the current user's roaming application
            // data.
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
                @"JalviBex\Spam Control\bw_list.dat");
        }
    }
}

/*
 * Imports a legacy sender whitelist and blacklist file from the current user's application data
 * folder into the sender-list settings, once. The whole import runs from the constructor. Lines
 * starting with the whitelist or blacklist prefix are reduced to their address masks, the file is
 * renamed to a backup name, and then each list is written through its own IEmailSenderListUpdater.
 * Any exception during the import is logged and swallowed, so the import never makes the
 * constructor throw.
 */
using System;
using NLog;
using System.Linq;
using System.IO;

namespace EmailScanningSettingsUI
{
    class LegacyBlackWhiteListLoader
    {
        private const string WhitelistEntryPrefix = "whitelist ";
        private const string BlacklistEntryPrefix = "blacklist ";
        private const char CommentSymbol = '#';

        private readonly IFilesystemServices _filesystemServices;
        private readonly Logger _logger = LogManager.GetCurrentClassLogger();
        private readonly IEmailSenderListUpdater _whitelistUpdater;
        private readonly IEmailSenderListUpdater _blacklistUpdater;

        public LegacyBlackWhiteListLoader(
            IFilesystemServices filesystemServices, 
            IEmailSenderListUpdater whitelistUpdater, 
            IEmailSenderListUpdater blacklistUpdater)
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
                var blackWhiteListFilePath = GetBlackWhiteListFilePath();
                if (!_filesystemServices.FileExists(blackWhiteListFilePath))
                {
                    // With no legacy file, nothing is renamed and the updaters are never called,
                    // so the existing lists stay untouched.
                    return;
                }

                var blackWhiteListEntries = _filesystemServices.ReadLinesFromFile(blackWhiteListFilePath);
                var whiteList = FilterEntriesByPrefix(blackWhiteListEntries, WhitelistEntryPrefix);
                var blackList = FilterEntriesByPrefix(blackWhiteListEntries, BlacklistEntryPrefix);

                // The file is renamed before the lists are written. If a SetSenders call fails
                // afterwards, the file has already moved and will not be read on a later run.
                RemoveBlackWhiteList(blackWhiteListFilePath);

                _whitelistUpdater.SetSenders(whiteList);
                _blacklistUpdater.SetSenders(blackList);

                _logger.Info($"Loaded {whiteList.Length} whitelist and {blackList.Length} blacklist senders from legacy config");
            }
            catch (Exception e)
            {
                _logger.Error(e, "Failed to load legacy blackwhitelist config.");
            }
        }

        private string[] FilterEntriesByPrefix(string[] blackWhiteListEntries, string entryPrefix)
        {
            // A line must begin exactly with the prefix, including its trailing space, and the
            // match is case-sensitive, so indented or differently cased lines are skipped.
            return blackWhiteListEntries
                .Where(line => line.StartsWith(entryPrefix))
                .Select(entry => ExtractAddressMask(entry)).ToArray();
        }

        private string ExtractAddressMask(string whitelistEntry)
        {
            var commentStart = whitelistEntry.IndexOf(CommentSymbol);
            var addressMaskLength = commentStart != -1 
                ? commentStart - WhitelistEntryPrefix.Length 
                : whitelistEntry.Length - WhitelistEntryPrefix.Length;

            return whitelistEntry.Substring(WhitelistEntryPrefix.Length, addressMaskLength).TrimEnd();
        }

        private void RemoveBlackWhiteList(string blackWhiteListFilePath)
        {
            var blackWhiteListBackupFilePath = blackWhiteListFilePath + ".bak";
            // If a backup already exists, the original is moved to the next free numbered backup
            // name, so it is not imported again on the next run.
            var backupIndex = 1;
            while (_filesystemServices.FileExists(blackWhiteListBackupFilePath))
                blackWhiteListBackupFilePath = blackWhiteListFilePath + ".bak" + backupIndex++;
            _filesystemServices.RenameFile(blackWhiteListFilePath, blackWhiteListBackupFilePath);
        }

        private string GetBlackWhiteListFilePath()
        {
            return Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), 
                @"JalviBex\Spam Control\bw_list.dat");
        }
    }
}

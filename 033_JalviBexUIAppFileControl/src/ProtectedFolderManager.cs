/*
 * Presents and edits the set of protected folders on top of ProtectedFolderSettings. LoadItems
 * turns the effective path list into ProtectedFolder objects. Each object gets a flag taken from
 * the list the path belongs to: user-added, default or admin-added. ProtectFolder and
 * UnprotectFolder change the default and admin lists only through exclusion entries: for those
 * paths they add or remove an exclusion, while other paths go into or out of the user-added list.
 * Refreshes of the effective list are passed on through ProtectedFoldersChanged, so listeners
 * reload after the settings layer has recomputed the effective paths.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JalviBex.UI.AppFileControl.Helpers;
using JalviBex.UI.AppFileControl.Model;
using NLog;

namespace JalviBex.UI.AppFileControl
{
    internal class ProtectedFolderManager
    {
        public event Action ProtectedFoldersChanged = () => {}; // Here to eliminate null-check for each call

        public ProtectedFolderManager(ProtectedFolderSettings protectedFolderSettings)
        {
            _settings = protectedFolderSettings;

            // Every refresh of the effective list reaches subscribers of ProtectedFoldersChanged,
            // including the forced refreshes raised when a read-only flag changes.
            _settings.EffectiveProtectedPaths.Refreshed += OnProtectedFoldersChanged;
        }

        public IReadOnlyCollection<ProtectedFolder> LoadItems()
        {
            // The user and default lists and both read-only flags are read once here and shared by
            // every item's check below, instead of being reloaded per path.
            var userProtectedPaths = _settings.UserAddedProtectedPaths.LoadItems();
            var defaultProtectedPaths = _settings.DefaultProtectedPaths.LoadItems();
            var adminPathsAreReadOnly = _settings.IsProtectedPathsByAdminReadOnly;
            var defaultPathsAreReadOnly = _settings.IsAutoDiscoveryEnabledReadOnly;

            return _settings.EffectiveProtectedPaths.LoadItems()
                .Select(item => new ProtectedFolder(item, IsAdminControllablePath(item, userProtectedPaths, defaultProtectedPaths, defaultPathsAreReadOnly, adminPathsAreReadOnly)))
                .ToList();
        }

        /// <summary>
        /// Re-enabling a default or admin-added path means deleting its exclusion entry; any other
        /// path is appended to the user-added list together with its matcher.
        /// </summary>
        public void ProtectFolder(string folderPath)
        {
            var matcher = GetFolderPathMatcher(folderPath);
            if (IsDefaultPath(folderPath) ||
                IsPathAddedByAdmin(folderPath))
                _settings.ExcludedProtectedPaths.Remove(matcher);
            else
                _settings.UserAddedProtectedPaths.Add(folderPath, matcher);

            _logger.Info($"Path '{folderPath}' is protected now");
        }

        public void UnprotectFolder(string folderPath)
        {
            var matcher = GetFolderPathMatcher(folderPath);
            if (IsDefaultPath(folderPath) ||
                IsPathAddedByAdmin(folderPath))
                _settings.ExcludedProtectedPaths.Add(folderPath, matcher);
            else
            {
                // Remove returns how many entries matched. Zero means the path is effective
                // without being user-added, default or admin-added, so it is hidden with an
                // exclusion instead.
                var deletedItemsCount = _settings.UserAddedProtectedPaths.Remove(matcher);
                if (deletedItemsCount == 0)
                    _settings.ExcludedProtectedPaths.Add(folderPath, matcher);
            }

            _logger.Info($"Path '{folderPath}' is unprotected now");
        }

        public void RestoreDefaults()
        {
            _settings.UserAddedProtectedPaths.Remove(_ => true); // Removing everything
            // Exclusions go back to their configured default value rather than being emptied.
            _settings.ExcludedProtectedPaths.RestoreDefaultValue();

            _logger.Info("Default protected paths were restored");
        }

        public bool CanRestoreDefaults()
        {
            var userProtectedPaths = _settings.UserAddedProtectedPaths.LoadItems();
            var excludedPaths = _settings.ExcludedProtectedPaths.LoadItems();
            var isCustomPathsValueRestorable = !_settings.IsAutoDiscoveryEnabledReadOnly; // Can set default paths value
            var isAdminPathsValueRestorable = !_settings.IsProtectedPathsByAdminReadOnly; // Can set admin protected paths value
            var isProtectedPathsValueRestorable = isCustomPathsValueRestorable || isAdminPathsValueRestorable;

            // Example: no user paths, one exclusion, auto-discovery read-only and admin paths
            // writable gives (0 > 0 || 1 > 0) && (false || true), which is true.
            return (userProtectedPaths.Count > 0 || excludedPaths.Count > 0) && isProtectedPathsValueRestorable;
        }

        public bool CanAddNewFolders()
        {
            return !_settings.IsProtectedPathsByAdminReadOnly;
        }

        private void OnProtectedFoldersChanged()
        {
            ProtectedFoldersChanged();
        }

        /// <summary>
        /// Entries are compared with DirectoryPathComparer exactly as stored, without
        /// environment-variable expansion.
        /// </summary>
        private static Predicate<string> GetFolderPathMatcher(string folderPathToMatch)
        {
            return item => DirectoryPathComparer.Instance.Equals(item, folderPathToMatch);
        }

        private static bool ContainsPath(IReadOnlyCollection<string> paths, string path)
        {
            // Stored entries may hold environment variables, so they are expanded before
            // comparing; an entry such as %SystemDrive%\Data can then match an already expanded
            // path.
            var expandedPaths = paths.Select(item => Environment.ExpandEnvironmentVariables(item));
            return expandedPaths.Contains(path, DirectoryPathComparer.Instance);
        }

        private bool IsDefaultPath(string folderPath)
        {
            var defaultPaths = _settings.DefaultProtectedPaths.LoadItems();

            return ContainsPath(defaultPaths, folderPath);
        }

        private bool IsPathAddedByAdmin(string folderPath)
        {
            var adminAddedPaths = _settings.AdminAddedProtectedPaths.LoadItems();

            return ContainsPath(adminAddedPaths, folderPath);
        }

        /// <summary>
        /// A path in the user list yields false regardless of the flags. Otherwise a default path
        /// takes the auto-discovery read-only flag, and any remaining path is treated as
        /// admin-added and takes the admin read-only flag. The result becomes the second
        /// ProtectedFolder argument.
        /// </summary>
        private bool IsAdminControllablePath(string folderPath, IReadOnlyCollection<string> userProtectedPaths, IReadOnlyCollection<string> defaultPaths, bool defaultPathsAreReadOnly, bool adminPathsAreReadOnly)
        {
            // User has control of this path
            var isUserPath = ContainsPath(userProtectedPaths, folderPath);
            if (isUserPath)
                return false;

            // Set value readonly state to path type
            var isDefaultPath = ContainsPath(defaultPaths, folderPath);
            if (isDefaultPath)
                return defaultPathsAreReadOnly;

            // Else admin-added path, set readonly state to it
            return adminPathsAreReadOnly;
        }

        private readonly ProtectedFolderSettings _settings;
        private static Logger _logger = LogManager.GetCurrentClassLogger();
    }
}

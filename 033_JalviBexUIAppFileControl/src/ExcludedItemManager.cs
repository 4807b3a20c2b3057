/*
 * Builds the list of exclusions shown to the user by merging administrator entries and user
 * entries from one ExclusionsSettings instance, and edits the user path and app lists in that same
 * instance. Reads go through LoadItems, which yields admin items, then user paths, then user apps,
 * each wrapped as an ExcludedItem tagged with its source. Writes add or remove entries through the
 * settings list managers. A new path exclusion is first rewritten to UNC form when it sits on a
 * network drive. Refreshed notifications from the settings reach listeners as ExclusionsChanged.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using JalviBex.UI.AppFileControl.Helpers;
using JalviBex.UI.AppFileControl.Model;
using NLog;

namespace JalviBex.UI.AppFileControl
{
    /// <summary>
    /// Item manager for excluded items.
    /// </summary>
    internal class ExcludedItemManager
    {
        private static Logger _logger = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Single source for every list, flag and switch read or changed here; the constructor
        /// subscribes to its Refreshed event, so the instance passed in must not be null.
        /// </summary>
        private ExclusionsSettings _settings;
        private readonly IFileSystemServices _fileSystemServices;
        private readonly ILocalToUncPathConverter _localToUncPathConverter;
        
        
        /// <summary>
        /// Starts with an empty handler, so OnUserExclusionsChanged can call Invoke without a null
        /// check even when nobody has subscribed.
        /// </summary>
        public event Action ExclusionsChanged = delegate { };

        /// <summary>
        /// Initializes a new instance of the <see cref="ExcludedItemManager"/> class.
        /// </summary>
        /// <param name="settings">Exclusion settings.</param>
        public ExcludedItemManager(ExclusionsSettings settings, IFileSystemServices fileSystemServices, ILocalToUncPathConverter localToUncPathConverter)
        {
            this._settings = settings;
            _fileSystemServices = fileSystemServices;
            _localToUncPathConverter = localToUncPathConverter;
            // Every Refreshed notification from the settings is passed on as ExclusionsChanged,
            // whether or not this manager made the change.
            _settings.Refreshed += OnUserExclusionsChanged;
        }
        
        public bool AreExclusionsReadOnly()
        {
            // The read-only state comes from the flags on the admin excluded paths setting; when
            // it is set, LoadItems leaves out all user paths and user apps.
            return _settings.AdminExcludedPathsFlags.IsReadOnly();
        }

        /// <summary>
        /// Loads path and item exclusions.
        /// </summary>
        /// <returns>Read-only collection of app and path exclusions.</returns>
        public IReadOnlyCollection<ExcludedItem> LoadItems()
        {
            // The result is rebuilt from settings on every call, in this order: admin items unless
            // hidden, then user paths, then user apps.
            return LoadExcludedPaths()
                .Concat(LoadExcludedApps())
                .ToList();
        }

        /// <summary>
        /// Excludes path.
        /// </summary>
        /// <param name="path">File or directory path.</param>
        public void ExcludePath(string path)
        {
            // The path is converted before both storing and matching, so the predicate below
            // compares against the same UNC form that gets saved.
            path = ConvertPathToUncIfNeeded(path);

            // The predicate compares stored paths with EqualsIgnoreCase against the converted
            // path, so "C:\Temp" and "c:\temp" are treated as the same entry.
            _settings.UserExcludedPaths.Add(new ExcludedPath(path),
                item => IsMatchingPath(item, path));
            _logger.Info($"Path '{path}' was excluded");
        }

        /// <summary>
        /// Excludes paths.
        /// </summary>
        /// <param name="paths">File or directory paths.</param>
        public void ExcludePaths(List<string> paths)
        {
            List<ExcludedPath> excludedPaths = new List<ExcludedPath>();
            foreach (var path in paths)
            {
                // Each path is converted the same way as in ExcludePath, but AddMultiple is given
                // no matching predicate, unlike the single Add.
                var excludedPath = ConvertPathToUncIfNeeded(path);
                excludedPaths.Add(new ExcludedPath(excludedPath));
                // The log line is written for each path before the batch is stored, so it appears
                // even if AddMultiple later fails.
                _logger.Info($"Path '{excludedPath}' will be excluded");
            }

            _settings.UserExcludedPaths.AddMultiple(excludedPaths);
        }

        /// <summary>
        /// Excludes application by name and type.
        /// </summary>
        /// <param name="name">Application name.</param>
        /// <param name="type">Application type.</param>
        public void ExcludeAppByNameAndType(string name, string type)
        {
            _settings.UserExcludedApps.Add(new ExcludedApp(name, type),
                item => IsMatchingAppByNameAndType(item, name, type));
            _logger.Info($"App '{name}'/'{type}' was excluded by name and type");
        }

        /// <summary>
        /// Removes path exclusion.
        /// </summary>
        /// <param name="path">Path.</param>
        public void RemovePathExclusion(string path)
        {
            // The path is matched as given, with no UNC conversion, so callers pass the stored
            // form, such as the Item text returned by LoadItems.
            _settings.UserExcludedPaths.Remove(item => IsMatchingPath(item, path));
            _logger.Info($"Path '{path}' was removed");
        }

        /// <summary>
        /// Removes application exclusion by name.
        /// </summary>
        /// <param name="name">Application name.</param>
        public void RemoveAppExclusionByName(string name)
        {
            // The match is on name alone, so entries with that name are targeted whatever their
            // type.
            _settings.UserExcludedApps.Remove(item => IsMatchingAppByName(item, name));
            _logger.Info($"App '{name}' was removed by name");
        }

        /// <summary>
        /// Removes application exclusion by name and type.
        /// </summary>
        /// <param name="name">Application name.</param>
        /// <param name="type">Application type.</param>
        public void RemoveAppExclusionByNameAndType(string name, string type)
        {
            _settings.UserExcludedApps.Remove(item => IsMatchingAppByNameAndType(item, name, type));
            _logger.Info($"App '{name}'/'{type}' was removed by name and type");
        }
        
        /// <summary>
        /// Checks is path excluded by admin.
        /// </summary>
        /// <param name="name">The item to search.</param> 
        /// <returns>True if item is excluded by admin</returns>
        public bool IsPathExcludedByAdmin(string name)
        {
            // Searches the full admin list, including manual, realtime and spyware entries when
            // those switches are on. It uses exact ordinal equality rather than the
            // case-insensitive helpers below. HideExclusions and the read-only flag play no part
            // here.
            ExcludedItem excludedItem = LoadPathsExcludedByAdmin().FirstOrDefault(item => item.Item == name);

            if (excludedItem == null)
            {
                // No admin entry has this exact text, which also covers an empty admin list.
                return false;
            }
            return excludedItem.Item == name;
        }

        private void OnUserExclusionsChanged()
        {
            ExclusionsChanged.Invoke();
        }
        
        private bool IsMatchingPath(ExcludedPath itemToMatch, string path)
        {
            return itemToMatch.Path.EqualsIgnoreCase(path);
        }
        
        private bool IsMatchingAppByName(ExcludedApp itemToMatch, string name)
        {
            return itemToMatch.Name.EqualsIgnoreCase(name);
        }
        
        private bool IsMatchingAppByNameAndType(ExcludedApp itemToMatch, string name, string type)
        {
            return itemToMatch.Name.EqualsIgnoreCase(name) &&
                   itemToMatch.Type.EqualsIgnoreCase(type);
        }
        
        /// <summary>
        /// Builds admin items in steps. It starts from the admin path strings and drops any that
        /// equal a DeepGuard application hash. It then adds manual-scan objects, realtime-scan
        /// objects and spyware or riskware names, each only when its enabled switch is true.
        /// </summary>
        private IReadOnlyCollection<ExcludedItem> LoadPathsExcludedByAdmin()
        {
            List<ExcludedItem> excludedAdminPaths =
                _settings.AdminExcludedPaths.LoadItems()
                    .Select(item => new ExcludedItem(item, ExcludedItemType.PathByAdmin)).ToList();

            var excludedAppIdsDeepGuard =
                _settings.AdminExcludedAppsForDeepGuard.LoadItems().Select(item => new ExcludedAppByHash(item.Sha1Hash));

            foreach (var it in excludedAppIdsDeepGuard)
            {
                // At most one entry is removed per hash: for admin paths [A, H, H] and one hash H
                // the result is [A, H]. The comparison is ordinal, so case must match exactly.
                int indexFound = excludedAdminPaths.FindIndex(item => item.Item.Equals(it.Sha1Hash, StringComparison.Ordinal));
                if (indexFound >= 0)
                {
                    excludedAdminPaths.RemoveAt(indexFound);
                }
            }

            if (_settings.AdminExcludedPathsManualEnabled.GetValue())
            {
                var excludedAdminPathsManual = _settings.AdminExcludedPathsManual.LoadItems()
                    .Select(item => new ExcludedItem(item.Path, ExcludedItemType.PathByAdminManual));
                excludedAdminPaths.AddRange(excludedAdminPathsManual);
            }

            if (_settings.AdminExcludedPathsRealtimeEnabled.GetValue())
            {
                var excludedAdminPathsRealtime = _settings.AdminExcludedPathsRealtime.LoadItems()
                    .Select(item => new ExcludedItem(item.Path, ExcludedItemType.PathByAdminRealtime));

                excludedAdminPaths.AddRange(excludedAdminPathsRealtime);
            }

            if (_settings.AdminExcludedSpywareRiskwareEnabled.GetValue())
            {
                // These are infection names rather than paths, tagged AppByAdmin, yet they are
                // added to the same admin list as the paths.
                var excludedAppByAdmins = _settings.AdminExcludedSpywareRiskware.LoadItems()
                    .Select(item => new ExcludedItem(item, ExcludedItemType.AppByAdmin));

                excludedAdminPaths.AddRange(excludedAppByAdmins);
            }

            return excludedAdminPaths;
        }

        private IReadOnlyCollection<ExcludedItem> LoadPathsExcludedByUser()
        {
            return _settings.UserExcludedPaths.LoadItems()
                .Select(item => new ExcludedItem(item.Path, ExcludedItemType.Path)).ToList();
        }
        
        private IReadOnlyCollection<ExcludedItem> LoadExcludedPaths()
        {
            var itemList = new List<ExcludedItem>();
            // When HideExclusions is true, every admin item is dropped from the display list,
            // while IsPathExcludedByAdmin still finds them.
            if (!_settings.HideExclusions.GetValue())
            {
                itemList.AddRange(LoadPathsExcludedByAdmin());
            }

            // In read-only mode user paths are left out of the list even though they stay stored
            // in settings.
            if (!AreExclusionsReadOnly())
            {
                itemList.AddRange(LoadPathsExcludedByUser());
            }
            return itemList;
        }

        private IReadOnlyCollection<ExcludedItem> LoadAppsExcludedByUser()
        {
            return _settings.UserExcludedApps.LoadItems()
                .Select(item => new ExcludedItem(item.Name, ExcludedItemType.App)).ToList();
        }

        private IReadOnlyCollection<ExcludedItem> LoadExcludedApps()
        {
            List<ExcludedItem> itemList = new List<ExcludedItem>();
            // Same read-only rule as for user paths; admin spyware names reach the list through
            // LoadPathsExcludedByAdmin instead.
            if (!AreExclusionsReadOnly())
            {
                itemList.AddRange(LoadAppsExcludedByUser());
            }
            return itemList;
        }

        /// <summary>
        /// Only a Network drive type triggers conversion, and the path is then replaced by whatever
        /// the converter returns. Local or Unknown drive types keep the path unchanged. An
        /// IOException or Win32Exception from either call is logged and the original path is
        /// returned; any other exception reaches the caller.
        /// </summary>
        private string ConvertPathToUncIfNeeded(string path)
        {
            try
            {
                var driveType = _fileSystemServices.GetDriveTypeFromDirectoryPath(path);
                if (DriveType.Network == driveType)
                {
                    return _localToUncPathConverter.Convert(path);
                }
            }
            catch (IOException ioExc)
            {
                _logger.Error(ioExc, "Failed to convert path '{path}'", path);
            }
            catch (Win32Exception win32Exc)
            {
                _logger.Error(win32Exc, "Failed to convert path '{path}'", path);
            }
            return path;
        }
    }
}

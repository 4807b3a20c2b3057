/*
 * Forwards quarantine list, delete, restore and submit requests to IQuarantineApi and keeps
 * exclusions in step with restores. Before a restore it excludes the item's file path and its
 * file-like sub-items. For Spyware or Riskware it also excludes the malware name and type. If the
 * API restore fails, those exclusions are removed again and the error is rethrown. Listing
 * failures are logged and turn into an empty list, while delete and submit errors reach the
 * caller.
 */
using System;
using System.Collections.Generic;
using JalviBex.Api;
using JalviBex.UI.AppFileControl.Helpers;
using NLog;

namespace JalviBex.UI.AppFileControl
{
    internal class QuarantineItemManager : IQuarantineItemManager
    {
        public QuarantineItemManager(IQuarantineApi quarantineApi, ExcludedItemManager excludedItemManager, BlockedAppManager blockedAppManager)
        {
            _quarantineApi = quarantineApi;
            _excludedItemManager = excludedItemManager;
            _blockedAppManager = blockedAppManager;
        }

        /// <summary>
        /// Any exception from the API is logged and yields an empty list, so callers see a failure
        /// the same way as an empty quarantine.
        /// </summary>
        public IReadOnlyCollection<QuarantineItem> LoadItems()
        {
            try
            {
                return _quarantineApi.ListItems();
            }
            catch (Exception e)
            {
                _logger.Error(e);
            }
            return new List<QuarantineItem>();
        }

        public void DeleteItem(QuarantineItem item)
        {
            _quarantineApi.DeleteItem(item.Id);
            _logger.Info($"Quarantined item '{item.Id}' was deleted");
        }
        
        public void RestoreItem(QuarantineItem item)
        {
            // This call runs outside the try block, so an exception here reaches the caller before
            // any restore is attempted and nothing is rolled back.
            ExcludeRestoredItem(item);

            try
            {
                _quarantineApi.RestoreItem(item.Id, item.TypeSPApi);
                _logger.Info($"Quarantined item '{item.Id}' was restored");
            }
            catch (Exception e)
            {
                _logger.Error(e);
                // Sub-item paths added in ExcludeRestoredItem are removed here too.
                RemoveExclusion(item);
                throw;
            }
        }
        
        public SubmissionResult SubmitItem(int id, string email, string comments)
        {
            return _quarantineApi.SubmitItem(id, email, comments);
        }

        private void ExcludeRestoredItem(QuarantineItem item)
        {
            var pathsToExclude = new List<string>();
            // A file item also loses its blocked-app entry by file name. An application item,
            // having no file name, relies only on its sub-items and on type-based exclusion.
            if (!string.IsNullOrEmpty(item.FileName)) // Not application
            {
                pathsToExclude.Add(item.FilePath);
                _blockedAppManager.RemoveFromSettings(item.FileName);
            }

            // Only sub-items that LooksLikeFilePath accepts are excluded; other strings are
            // skipped.
            foreach (var subItem in item.SubItems)
                if (subItem.LooksLikeFilePath())
                    pathsToExclude.Add(subItem);

            if (pathsToExclude.Count > 0)
                _excludedItemManager.ExcludePaths(pathsToExclude);

            if (MustExcludeItemByAppAndType(item))
                _excludedItemManager.ExcludeAppByNameAndType(item.MalwareName, item.Type);
        }

        /// <summary>
        /// Undoes the path and name-and-type exclusions under the same conditions as
        /// ExcludeRestoredItem, removing each path one at a time.
        /// </summary>
        private void RemoveExclusion(QuarantineItem item)
        {
            if (!string.IsNullOrEmpty(item.FileName)) // Not application
                _excludedItemManager.RemovePathExclusion(item.FilePath);

            foreach (var subItem in item.SubItems)
                if (subItem.LooksLikeFilePath())
                    _excludedItemManager.RemovePathExclusion(subItem);

            if (MustExcludeItemByAppAndType(item))
                _excludedItemManager.RemoveAppExclusionByNameAndType(item.MalwareName, item.Type);
        }

        private bool MustExcludeItemByAppAndType(QuarantineItem quarantineItem)
        {
            // The type match ignores case, so values such as spyware or RISKWARE qualify.
            return quarantineItem.Type.EqualsIgnoreCase("Spyware") || quarantineItem.Type.EqualsIgnoreCase("Riskware");
        }

        private readonly IQuarantineApi _quarantineApi;
        private readonly ExcludedItemManager _excludedItemManager;
        private readonly BlockedAppManager _blockedAppManager;
        private static Logger _logger = LogManager.GetCurrentClassLogger();
    }
}

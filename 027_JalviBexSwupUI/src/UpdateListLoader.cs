/*
 * Builds the update lists the UI shows from three settings-backed collections: installation
 * history, the operations currently queued and the missing updates from the last scan.
 * LoadUpdateInstallations lists queued work first and then past installations, dropping old
 * failures that the last scan no longer reports. LoadUpdatesToInstall offers missing updates that
 * are neither queued nor installed recently, unless that recent attempt failed. "Recent" is judged
 * against the last scan time from ILastScanningTimeProvider. Every call reads the settings afresh.
 */
using JalviBex.Api;
using JalviBex.SwupUI.Helpers;
using JalviBex.SwupUI.Model;
using System;
using System.Collections.Generic;
using System.Linq;

namespace JalviBex.SwupUI
{
    class UpdateListLoader : IUpdateListLoader
    {
        private readonly ISettings _settingsApi;
        private readonly ILastScanningTimeProvider _lastScanningTimeProvider;

        public UpdateListLoader(ISettings settingsApi, ILastScanningTimeProvider lastScanningTimeProvider)
        {
            _settingsApi = settingsApi;
            _lastScanningTimeProvider = lastScanningTimeProvider;
        }

        public IReadOnlyCollection<UpdateItem> LoadUpdateInstallations()
        {
            var updateHistory = LoadUpdateHistory();
            var currentOperations = LoadCurrentOperations();

            foreach (var currentOperationItem in currentOperations)
            {
                // Queued items take their installation time from the matching history entry, so
                // the time is carried over and the same item is not listed twice.
                var matchingHistoryItem = updateHistory.FirstOrDefault(item => item.IsSame(currentOperationItem));
                if (matchingHistoryItem != null)
                {
                    currentOperationItem.InstallationTime = matchingHistoryItem.InstallationTime;
                }
            }

            // Queued items are sorted by stage and then by name, and they come ahead of all
            // history items in the result.
            var currentOperationsOrdered = currentOperations.OrderBy(item => item.Status.Stage).ThenBy(item => item.Name).ToList();

            // History items already shown as queued are skipped, as are failures that the last
            // scan no longer reports and that predate it.
            var updatesNotInCurrentOperations = updateHistory.Where(item => !item.IsContainedIn(currentOperationsOrdered)).Where(item => !IsUpdateFailedAndObsolete(item));

            return currentOperationsOrdered.Concat(updatesNotInCurrentOperations).ToList();
        }

        public IReadOnlyCollection<UpdateItem> LoadUpdatesToInstall()
        {
            var currentOperations = LoadCurrentOperations().ToList();
            var updateHistory = LoadUpdateHistory().Where(item => !IsUpdateOutdated(item)).ToList();

            // A missing update is offered unless it is queued or has a history entry since the
            // last scan that did not fail. For example, a recent successful install hides it,
            // while a recent failure or an install before the scan shows it again.
            return LoadMissingUpdates().Where(item => !item.IsContainedIn(currentOperations)).Where(item => !item.IsContainedIn(updateHistory) || updateHistory.FirstOrDefault(historyItem => historyItem.IsSame(item)).IsFailed).ToList();
        }

        private IReadOnlyCollection<UpdateItem> LoadUpdateHistory()
        {
            // The history is stored as a dictionary, and only its values are used, in dictionary
            // order; an absent key gives an empty list.
            return _settingsApi.GetValue("status.windows.software_updater.installation.log.records", new Dictionary<string, UpdateItem>()).Values;
        }

        private IReadOnlyCollection<UpdateItem> LoadMissingUpdates()
        {
            // Service packs are never offered for installation.
            return _settingsApi.GetValue("status.windows.software_updater.scanning.last_scanning.missing_updates", Array.Empty<UpdateItem>()).Where(item => !item.IsServicePack()).ToList();
        }

        private IReadOnlyCollection<UpdateItem> LoadCurrentOperations()
        {
            return _settingsApi.GetValue("windows.software_updater.current_status.patches_to_install", Array.Empty<UpdateItem>());
        }

        private bool IsUpdateFailedAndObsolete(UpdateItem updateItem)
        {
            // The missing-update list is re-read from the settings for each history item checked.
            var missingUpdates = LoadMissingUpdates();
            return updateItem.IsFailed && !updateItem.IsContainedIn(missingUpdates) && IsUpdateOutdated(updateItem);
        }

        private bool IsUpdateOutdated(UpdateItem updateItem)
        {
            var lastScanningTime = _lastScanningTimeProvider.GetLastScanningTime();
            // Whole seconds: an installation at 1000 is outdated when the last scan ran at 2000,
            // but not when both are 1000.
            return updateItem.InstallationTime < lastScanningTime.ToUnixTimeSeconds();
        }
    }
}

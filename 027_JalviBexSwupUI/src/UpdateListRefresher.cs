/*
 * Refreshes an observable list of update items in place. Each refresh loads items through an
 * injected delegate, stamps each item's reboot flag from settings and applies an optional text
 * filter. Fake items still in the current list are merged in unless a newer real item overrides
 * them. Every item then gets its install availability from admin rights, proxy setting or download
 * method. The bound collection is rebuilt only when the result differs by id-sorted comparison,
 * and items found in the old list keep their selection.
 */
using JalviBex.SwupUI.Helpers;
using JalviBex.SwupUI.Model;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace JalviBex.SwupUI
{
    internal class UpdateListRefresher : IUpdateListRefresher
    {
        /// <summary>
        /// Static and shared by all instances; used only for the change check before the list is
        /// rebuilt.
        /// </summary>
        private static readonly UpdateItemEqualityComparer UpdateItemComparer = new UpdateItemEqualityComparer();

        /// <summary>
        /// Called once per Refresh; MainWindow supplies one loader for installations and another
        /// for updates to install.
        /// </summary>
        private readonly System.Func<IReadOnlyCollection<UpdateItem>> _updateListLoader;
        private readonly ISwupMiscSettings _swupMiscSettings;
        private readonly ISwupPmProxySettings _swupPmProxySettings;
        private readonly IOperatingSystemServices _operatingSystemServices;
        private readonly CanExecuteInfoProvider _canExecuteInfoProvider;

        #region Initialization

        public UpdateListRefresher(
            System.Func<IReadOnlyCollection<UpdateItem>> updateListLoader,
            ISwupMiscSettings swupMiscSettings,
            ISwupPmProxySettings swupPmProxySettings,
            IOperatingSystemServices operatingSystemServices,
            CanExecuteInfoProvider canExecuteInfoProvider)
        {
            _updateListLoader = updateListLoader;
            _swupMiscSettings = swupMiscSettings;
            _swupPmProxySettings = swupPmProxySettings;
            _operatingSystemServices = operatingSystemServices;
            _canExecuteInfoProvider = canExecuteInfoProvider;
        }

        #endregion

        #region Public Methods

        public void Refresh(ObservableCollection<UpdateItem> currentUpdateList, string filteringText)
        {
            var loadedList = LoadFilteredUpdateList(filteringText);

            var updateListToDisplay = BuildNewUpdateListForDisplay(currentUpdateList, loadedList);

            FillCanInstallInfos(updateListToDisplay);

            // When the lists compare equal the bound collection keeps its existing items
            // untouched, including their selection and availability, so the UI is not reset.
            if (!AreUpdateListsEqual(currentUpdateList, updateListToDisplay))
            {
                // The snapshot must be taken before Clear, otherwise previous selections could no
                // longer be looked up.
                var currentUpdateListCopy = currentUpdateList.ToList();

                currentUpdateList.Clear();

                foreach (var newItem in updateListToDisplay)
                {
                    // An item with no IsSame match in the snapshot, for example a newly published
                    // update, starts unselected.
                    newItem.IsSelectedForUpdate = WasUpdateItemSelectedPreviously(currentUpdateListCopy, newItem);

                    currentUpdateList.Add(newItem);
                }
            }
        } 

        #endregion

        #region Private helpers

        private void FillCanInstallInfos(IReadOnlyCollection<UpdateItem> updateList)
        {
            foreach (var update in updateList)
            {
                // Precedence: missing admin rights wins over everything, an enabled proxy makes
                // every item available, and only otherwise does the item's download method decide.
                if (!_operatingSystemServices.IsAdministrator)
                {
                    update.CanInstallInfo = _canExecuteInfoProvider.NoAdminRights();
                }
                else if (_swupPmProxySettings.IsPmProxyEnabled())
                {
                    update.CanInstallInfo = _canExecuteInfoProvider.Available();
                }
                else
                {
                    // This branch requires DownloadInfo to be non-null on every item.
                    update.CanInstallInfo =
                        _canExecuteInfoProvider.GetByDownloadMethod(update.DownloadInfo.Method);
                }
            }
        }

        private IReadOnlyCollection<UpdateItem> BuildNewUpdateListForDisplay(
            IReadOnlyCollection<UpdateItem> oldUpdateList,
            IReadOnlyCollection<UpdateItem> newUpdateList)
        {
            // Keep only those fake update items, which are not overriden by new items.

            var fakesNotOverridenByNewItems = new List<UpdateItem>();

            // Fake items come only from the list currently displayed; the loader's output is never
            // treated as fake here.
            foreach (var fakeItem in oldUpdateList.Where(item => item.IsFake))
            {
                var correspondingNewItem = newUpdateList.FirstOrDefault(item => item.IsSame(fakeItem));
                if (!DoesNewItemOverridesFake(correspondingNewItem, fakeItem))
                {
                    fakesNotOverridenByNewItems.Add(fakeItem);
                }
            }

            // Merged retained fake items with new items

            var result = new List<UpdateItem>();
            result.AddRange(fakesNotOverridenByNewItems);
            // New items matching a retained fake are dropped so each update appears once, and
            // retained fakes always come first in the result.
            result.AddRange(newUpdateList.Where(item => !item.IsContainedIn(fakesNotOverridenByNewItems)));

            return result;
        }

        private bool DoesNewItemOverridesFake(UpdateItem newItem, UpdateItem fakeItem)
        {
            // Traced cases: no matching new item keeps the fake; a match in any stage other than
            // Error drops it; an Error match drops it only if its InstallationTime is later, so an
            // equal time keeps the fake.
            return newItem != null &&
                (newItem.Status.Stage != UpdateStage.Error || // Don't need fake if error item is found
                 newItem.InstallationTime > fakeItem.InstallationTime); // Don't need fake, if new item is updated.
        }

        private bool AreUpdateListsEqual(
            IReadOnlyCollection<UpdateItem> left,
            IReadOnlyCollection<UpdateItem> right)
        {
            // Sorting by UpdateId on both sides makes a pure reordering count as equal; differing
            // counts make SequenceEqual return false.
            return left.OrderBy(item => item.UpdateId).SequenceEqual(right.OrderBy(item => item.UpdateId), UpdateItemComparer);
        }

        private IReadOnlyCollection<UpdateItem> LoadFilteredUpdateList(string filteringText)
        {
            var updateList = _updateListLoader().ToList();

            foreach (var updateItem in updateList)
            {
                // The setting is read once per item, so an empty load reads nothing.
                updateItem.Status.IsRebootRequired = _swupMiscSettings.IsRebootRequired();
            }

            // No filtering, return loaded list
            if (string.IsNullOrWhiteSpace(filteringText))
            {
                return updateList;
            }

            // Filtering update list
            return updateList
                .Where(updateItem => updateItem.MatchesFilteringText(filteringText))
                .ToList();
        }

        private static bool WasUpdateItemSelectedPreviously(IReadOnlyCollection<UpdateItem> previousList, UpdateItem newItem)
        {
            // Only the first IsSame match is considered, so if several previous items match, later
            // ones have no effect.
            var previousItem = previousList.FirstOrDefault(previousItem => previousItem.IsSame(newItem));
            return previousItem != null && previousItem.IsSelectedForUpdate;
        } 

        #endregion
    }
}

/*
 * Presents the excluded items from ExcludedItemManager with commands to add a path and remove
 * selected items. Adding asks the user for a string through the requester and passes it to
 * ExcludePath; removal runs through the progress dialog as a batch with the ExclusionsChanged
 * subscription suspended and SubscribeAndReload handed to a ScopeGuard. Outside a batch, each
 * ExclusionsChanged event reloads the list through the UI action executor.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using JalviBex.Tools;
using JalviBex.UI.AppFileControl.Model;
using JalviBex.Wpf.Commands;
using JalviBex.UI.AppFileControl.Helpers;

namespace JalviBex.UI.AppFileControl.ViewModel
{
    class ExcludedListViewModel
    {
        private readonly ExcludedItemManager _excludedItemManager;
        private readonly IUserInputStringRequester _exclusionItemRequester;
        private readonly IUiActionExecutor _uiActionExecutor;
        private readonly IProgressDialog _progressDialog;

        public ExcludedListViewModel(ExcludedItemManager excludedItemManager, 
            IUserInputStringRequester exclusionItemRequester,
            IUiActionExecutor uiActionExecutor,
            IProgressDialog progressDialog)
        {
            _excludedItemManager = excludedItemManager;
            _exclusionItemRequester = exclusionItemRequester;
            _uiActionExecutor = uiActionExecutor;
            _progressDialog = progressDialog;

            ExcludedItems = new ObservableCollection<ExcludedItem>();
            AddExcludedItem = new RelayCommand(_ => OnAddExcludedItem(), 
                _ => !excludedItemManager.AreExclusionsReadOnly());
            
            RemoveExcludedItems = new RelayCommand(OnRemoveExcludedItems, AreRemovableItemsSelected);

            SubscribeAndReload();
        }

        private void SubscribeAndReload()
        {
            _excludedItemManager.ExclusionsChanged += ReloadExcludedItemsAsync;
            ReloadExcludedItems();
        }

        private void Unsubscribe()
        {
            _excludedItemManager.ExclusionsChanged -= ReloadExcludedItemsAsync;
        }

        public ObservableCollection<ExcludedItem> ExcludedItems { get; }
        public ICommand AddExcludedItem { get; }
        public ICommand RemoveExcludedItems { get; }

        private void OnAddExcludedItem()
        {
            // Nothing is excluded when the request returns false.
            if (_exclusionItemRequester.RequestString(out string path))
            {
                _excludedItemManager.ExcludePath(path);
            }
        }

        private static IReadOnlyList<ExcludedItem> FromParameter(object parameter)
        {
            return new FastGenericReadOnlyList<ExcludedItem>((System.Collections.IList)parameter);
        }

        private void OnRemoveExcludedItems(object parameter)
        {
            var items = FromParameter(parameter);

            // Unlike the blocked-apps list, removal asks for no confirmation before the batch
            // starts.
            Unsubscribe();

            using (var guard = new ScopeGuard(SubscribeAndReload))
            {
                _progressDialog.RunAsyncBatch(new AsyncBatch<ExcludedItem>(items, item =>
                {
                    // App entries are removed by their name, every other type as a path exclusion.
                    if (item.Type == ExcludedItemType.App)
                    {
                        _excludedItemManager.RemoveAppExclusionByName(item.Item);
                    }
                    else
                    {
                        _excludedItemManager.RemovePathExclusion(item.Item);
                    }
                }));
            }
        }

        private bool AreRemovableItemsSelected(object parameter)
        {
            IReadOnlyList<ExcludedItem> items = FromParameter(parameter);

            // An empty selection disables removal, and so does a selection containing any
            // admin-controllable item. Example: three user items plus one admin-controllable one
            // give false.
            if (items.Count > 0)
            {
                return !items.Any(item => item.Type.IsAdminControllable());
            }

            return false;
        }

        private void ReloadExcludedItems()
        {
            var items = _excludedItemManager.LoadItems();

            // The existing collection is refilled, so the view's binding to ExcludedItems stays
            // attached.
            ExcludedItems.ReplaceRange(items);
        }

        private void ReloadExcludedItemsAsync()
        {
            _uiActionExecutor.ExecuteAsync(ReloadExcludedItems);
        }
    }
}

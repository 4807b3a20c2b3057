/*
 * Drives the quarantine list view. It keeps an observable collection of items loaded from the item
 * manager and exposes commands to restore, delete, look up online and submit the items passed to
 * each command as an IList selection. The list reloads whenever the quarantine settings raise
 * Refreshed. Restore and delete unhook that handler while their batch runs in the progress dialog,
 * then hook it back and reload. The excluded item manager is reached only through the Allow
 * command's predicate.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using JalviBex.Api;
using JalviBex.Tools;
using JalviBex.UI.AppFileControl.Helpers;
using JalviBex.Wpf.Commands;

namespace JalviBex.UI.AppFileControl.ViewModel
{
    internal class QuarantineItemListViewModel : NotifyPropertyChangedBase
    {
        private readonly QuarantineItemManager _quarantineItemManager;
        private readonly QuarantineSettings _quarantineSettings;
        private readonly QuarantineDialogServices _quarantineDialogServices;
        private readonly IQuarantineItemSubmitter _itemSubmitter;
        private readonly IUiActionExecutor _uiActionExecutor;
        private readonly IResourceLoader _resourceLoader;
        private readonly IUriLauncher _uriLauncher;
        private readonly IProgressDialog _progressDialog;
        private bool _isSampleSubmissionActivated;


        public QuarantineItemListViewModel(QuarantineItemManager quarantineItemManager,
            QuarantineSettings quarantineSettings,
            QuarantineDialogServices quarantineDialogServices,
            IQuarantineItemSubmitter itemSubmitter,
            IUiActionExecutor uiActionExecutor,
            IResourceLoader resourceLoader,
            IUriLauncher uriLauncher,
            IProgressDialog progressDialog,
            ExcludedItemManager excludedItemManager)
        {
            _quarantineItemManager = quarantineItemManager;
            _quarantineSettings = quarantineSettings;
            _quarantineDialogServices = quarantineDialogServices;
            _itemSubmitter = itemSubmitter;
            // The collection must exist before SubscribeAndReload, at the end of the constructor,
            // fills it.
            QuarantineItems = new System.Collections.ObjectModel.ObservableCollection<QuarantineItem>();

            _uiActionExecutor = uiActionExecutor;
            _resourceLoader = resourceLoader;
            _uriLauncher = uriLauncher;
            _progressDialog = progressDialog;

            IsSampleSubmissionActivated = GetSampleSubmissionActivatedValue();
            // The excluded item manager is captured by this predicate instead of kept in a field;
            // no other member uses it.
            AllowQuarantineItems = new RelayCommand(OnAllowQuarantineItems, parameter=> IsAllowButtonEnabled(parameter, excludedItemManager));
            DeleteQuarantineItems = new RelayCommand(OnDeleteQuarantineItems, AreItemsSelected);
            BrowseQuarantineItems = new RelayCommand(OnBrowseQuarantineItems, CanBrowseQuarantineItems);
            BrowseThisQuarantineItem = new RelayCommand(OnBrowseThisQuarantineItem, CanBrowseThisQuarantineItem);
            SubmitQuarantineItems = new RelayCommand(OnSubmitQuarantineItems, IsSubmitPossible);

            // The first load and later refreshes share one path. Unsubscribe must run before any
            // repeated call, or the handler would be attached twice and each Refreshed would
            // reload twice.
            SubscribeAndReload();
        }

        /// <summary>
        /// Example: releasing allowed, one item selected and exclusions read-only gives enabled
        /// only if that item's file name is admin-excluded. With writable exclusions, any non-empty
        /// selection enables the command.
        /// </summary>
        private bool IsAllowButtonEnabled(object parameter, ExcludedItemManager excludedItemManager)
        {
            return AllowReleasing
                   && AreItemsSelected(parameter)
                   && (!excludedItemManager.AreExclusionsReadOnly()
                       || CanAllowItem(parameter, excludedItemManager));
        }

        /// <summary>
        /// Holds only for exactly one selected item whose FileName is excluded by an admin.
        /// </summary>
        private bool CanAllowItem(object parameter, ExcludedItemManager excludedItemManager)
        {
            var selectedItems = FromParameter(parameter);
            return selectedItems.Count == 1
                   && excludedItemManager.IsPathExcludedByAdmin(selectedItems[0].FileName);
        }

        /// <summary>
        /// Adds the Refreshed handler and then reloads at once, so changes made while unsubscribed
        /// are picked up.
        /// </summary>
        private void SubscribeAndReload()
        {
            _quarantineSettings.Refreshed += ReloadQuarantineItemsAsync;
            ReloadQuarantineItems();
        }

        private void Unsubscribe()
        {
            _quarantineSettings.Refreshed -= ReloadQuarantineItemsAsync;
        }

        public System.Collections.ObjectModel.ObservableCollection<QuarantineItem> QuarantineItems { get; }
        public ICommand AllowQuarantineItems { get; }
        public ICommand DeleteQuarantineItems { get; }
        public ICommand BrowseQuarantineItems { get; }
        public ICommand BrowseThisQuarantineItem { get; }
        public ICommand SubmitQuarantineItems { get; }

        public bool IsSampleSubmissionActivated
        {
            get => _isSampleSubmissionActivated;
            set
            {
                _isSampleSubmissionActivated = value;
                RaisePropertyChanged(nameof(IsSampleSubmissionActivated));
            }
        }
      
        /// <summary>
        /// Read from settings on every access, so command checks see the current value.
        /// </summary>
        public bool AllowReleasing => _quarantineSettings.AllowReleasing.GetValue();

        /// <summary>
        /// The parameter must be an IList of QuarantineItem elements. It is wrapped rather than
        /// copied, so counts and items follow the live list.
        /// </summary>
        private static IReadOnlyList<QuarantineItem> FromParameter(object parameter) =>
            new FastGenericReadOnlyList<QuarantineItem>((System.Collections.IList) parameter);

        private void OnAllowQuarantineItems(object parameter)
        {
            // Checked again here as well as in the predicate, because ICommand.Execute can be
            // called regardless of CanExecute.
            if (!AllowReleasing)
            {
                return;
            }

            var selectedItems = FromParameter(parameter);

            // A single item awaiting a reboot stops the whole restore; the user is told, and no
            // item is restored.
            if (IsRebootPending(selectedItems))
            {
                _quarantineDialogServices.ReportRebootPending(selectedItems);
                return;
            }

            if(_quarantineDialogServices.ConfirmRestore(selectedItems))
            {
                // ConfirmOverwrite returns the items still to restore, which may be fewer than
                // were selected. If none remain, nothing runs.
                selectedItems = _quarantineDialogServices.ConfirmOverwrite(selectedItems);
                if (selectedItems.Count > 0)
                {
                    // Refreshed is unhooked so the restores cannot trigger reloads mid-batch.
                    // SubscribeAndReload, given to the ScopeGuard that is disposed at the end of
                    // the using block, re-adds the handler and reloads.
                    Unsubscribe();
                    using (new ScopeGuard(SubscribeAndReload))
                    {
                        var asyncBatch = new AsyncBatch<QuarantineItem>(selectedItems, AllowQuarantineItemInternal);

                        // A false batch result is reported as one restore error that does not name
                        // the failed items.
                        if (!_progressDialog.RunAsyncBatch(asyncBatch))
                        {
                            _quarantineDialogServices.ReportRestoreError();
                        }
                    }
                }
            }
        }

        private bool IsRebootPending(IReadOnlyList<QuarantineItem> selectedItems)
        {
            foreach (var item in selectedItems)
            {
                if (item.PendingReboot)
                {
                    return true;
                }
            }
            return false;
        }

        private void OnDeleteQuarantineItems(object parameter)
        {
            var selectedItems = FromParameter(parameter);
            if (_quarantineDialogServices.ConfirmDelete(selectedItems))
            {
                // Follows the same unhook, batch and rehook pattern as Allow, without the reboot
                // and overwrite checks.
                Unsubscribe();
                using (new ScopeGuard(SubscribeAndReload))
                {
                    var asyncBatch = new AsyncBatch<QuarantineItem>(selectedItems, DeleteQuarantineItemInternal);

                    if (!_progressDialog.RunAsyncBatch(asyncBatch))
                    {
                        _quarantineDialogServices.ReportDeleteError();
                    }
                }
            }
        }

        /// <summary>
        /// Enabled only for a single selection whose MalwareName is not null or whitespace.
        /// </summary>
        private bool CanBrowseQuarantineItems(object parameter)
        {
            var selectedItems = FromParameter(parameter);
            return selectedItems.Count == 1 && CanBrowseThisQuarantineItem(selectedItems[0].MalwareName);
        }

        private void OnBrowseQuarantineItems(object parameter)
        {
            var selectedItems = FromParameter(parameter);
            if (selectedItems.Count == 1)
            {
                OnBrowseThisQuarantineItem(selectedItems[0].MalwareName);
            }
        }

        /// <summary>
        /// Here the parameter is a malware name string, not a selection list.
        /// </summary>
        private bool CanBrowseThisQuarantineItem(object parameter) => !string.IsNullOrWhiteSpace((string)parameter);

        private void OnBrowseThisQuarantineItem(object parameter)
        {
            var name = (string) parameter;
            if (!string.IsNullOrWhiteSpace(name))
            {
                // The link prefix comes from resources, with a built-in fallback. The malware name
                // is appended as is, without URL encoding.
                if (!_resourceLoader.TryLoadString("Product.Links.InfectionDetails", out var infectionDetailsLinkFormat))
                {
                    infectionDetailsLinkFormat = "https://threat-descriptions.example/cgi-bin/search.cgi?search=";
                }

                _uriLauncher.Launch(infectionDetailsLinkFormat + name);
            }
        }

        private void OnSubmitQuarantineItems(object parameter)
        {
            var selectedItems = FromParameter(parameter);
            // Submits every item passed by its Id; the predicate limits this to one item that has
            // a file name.
            foreach (var item in selectedItems)
            {
                _itemSubmitter.SubmitItem(item.Id);
            }
        }

        /// <summary>
        /// Serves as the Delete predicate and as part of Allow's: true for any non-empty selection.
        /// </summary>
        private bool AreItemsSelected(object parameter) => FromParameter(parameter).Count > 0;

        private bool IsSubmitPossible(object parameter)
        {
            IReadOnlyList<QuarantineItem> selectedItems = FromParameter(parameter);
            if (selectedItems.Count != 1)
            {
                return false;
            }

            QuarantineItem itemToSubmit = selectedItems[0];
            return !string.IsNullOrEmpty(itemToSubmit.FileName);
        }

        /// <summary>
        /// Replaces the contents in place, so QuarantineItems keeps the same instance.
        /// </summary>
        private void ReloadQuarantineItems()
        {
            var newItems = _quarantineItemManager.LoadItems();
            QuarantineItems.ReplaceRange(newItems);
        }

        /// <summary>
        /// The Refreshed handler does not reload directly; it queues the reload on the UI action
        /// executor.
        /// </summary>
        private void ReloadQuarantineItemsAsync() => _uiActionExecutor.ExecuteAsync(ReloadQuarantineItems);

        private void AllowQuarantineItemInternal(QuarantineItem quarantineItem) =>
            _quarantineItemManager.RestoreItem(quarantineItem);

        private void DeleteQuarantineItemInternal(QuarantineItem quarantineItem) =>
            _quarantineItemManager.DeleteItem(quarantineItem);

        private bool GetSampleSubmissionActivatedValue()
        {
            if (!_resourceLoader.LoadActivationFlag("AppFileControl.Quarantine.Report.Activated"))
            {
                return false;
            }
            return true;
        }
    }
}

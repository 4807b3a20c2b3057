/*
 * Backs a list of blocked applications with Allow and Delete commands that act on the items
 * selected in the view, passed as the command parameter. The list is filled from BlockedAppManager
 * at construction and reloaded through the UI action executor whenever the manager raises
 * BlockedAppsChanged. Before a batch allow or delete runs, the view model unsubscribes from that
 * event, so it is not handled while the batch runs, and SubscribeAndReload is handed to a
 * ScopeGuard for when the using block ends.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using JalviBex.Tools;
using JalviBex.UI.AppFileControl.Helpers;
using JalviBex.UI.AppFileControl.Model;
using JalviBex.Wpf.Commands;
using System.Windows.Input;

namespace JalviBex.UI.AppFileControl.ViewModel
{
    class BlockedAppListViewModel : NotifyPropertyChangedBase
    {
        private readonly BlockedAppManager _blockedAppManager;
        private readonly BlockedAppsDialogServices _blockedAppsDialogServices;
        private readonly IUiActionExecutor _uiActionExecutor;
        private readonly QuarantineSettings _qsettings;
        private readonly IProgressDialog _progressDialog;

        private bool _canAllow;

        public BlockedAppListViewModel(BlockedAppManager blockedAppManager,
            BlockedAppsDialogServices blockedAppsDialogServices,
            IUiActionExecutor uiActionExecutor,
            QuarantineSettings qsettings,
            IProgressDialog progressDialog)
        {
            _blockedAppManager = blockedAppManager;
            _blockedAppsDialogServices = blockedAppsDialogServices;
            _uiActionExecutor = uiActionExecutor;
            _qsettings = qsettings;
            _progressDialog = progressDialog;

            BlockedAppDescriptions = new ObservableCollection<BlockedAppDescription>();

            AllowBlockedApps = new RelayCommand(OnAllowBlockedApps, CanAllowBlockedApps);
            DeleteBlockedApps = new RelayCommand(OnDeleteBlockedApps, AreItemsSelected);

            SubscribeAndReload();
        }

        /// <summary>
        /// Subscribes before loading, so a change raised during or after the load still leads to a
        /// reload.
        /// </summary>
        private void SubscribeAndReload()
        {
            _blockedAppManager.BlockedAppsChanged += ReloadBlockedAppsAsync;
            ReloadBlockedAppDescriptions();
        }

        private void Unsubscribe()
        {
            _blockedAppManager.BlockedAppsChanged -= ReloadBlockedAppsAsync;
        }


        public ObservableCollection<BlockedAppDescription> BlockedAppDescriptions { get; }

        public ICommand AllowBlockedApps { get; }
        public ICommand DeleteBlockedApps { get; }

        private static IReadOnlyList<BlockedAppDescription> FromParameter(object parameter)
        {
            // The parameter must be the view's selected-items IList; anything else fails the cast
            // with InvalidCastException.
            return new FastGenericReadOnlyList<BlockedAppDescription>((System.Collections.IList)parameter);
        }

        private void OnAllowBlockedApps(object parameter)
        {
            var items = FromParameter(parameter);

            // Nothing is unsubscribed or run when the user declines the confirmation.
            if (_blockedAppsDialogServices.ConfirmAllow(items))
            {
                Unsubscribe();

                // The guard receives SubscribeAndReload only after Unsubscribe, to restore the
                // subscription and reload the list once the block is left.
                using (var guard = new ScopeGuard(SubscribeAndReload))
                {
                    _progressDialog.RunAsyncBatch(new AsyncBatch<BlockedAppDescription>(items, _blockedAppManager.Allow));
                }
            }
        }

        private void OnDeleteBlockedApps(object parameter)
        {
            var items = FromParameter(parameter);

            if (_blockedAppsDialogServices.ConfirmDelete(items))
            {
                Unsubscribe();

                using (var guard = new ScopeGuard(SubscribeAndReload))
                {
                    _progressDialog.RunAsyncBatch(new AsyncBatch<BlockedAppDescription>(items, _blockedAppManager.Delete));
                }
            }
        }

        private bool AreItemsSelected(object parameter)
        {
            IReadOnlyList<BlockedAppDescription> items = FromParameter(parameter);
            return items.Count > 0;
        }

        public bool CanAllow
        {
            get => _canAllow;
            private set => Set(ref _canAllow, value);
        }

        private bool CanAllowBlockedApps(object parameter)
        {
            var items = FromParameter(parameter);
            // CanAllow is refreshed each time the command's availability is queried, so the view
            // can bind to it. Example: with releasing allowed and a selection containing one
            // AdminBlocked item, CanAllow becomes false; with an empty selection CanAllow can be
            // true while the command still reports false.
            CanAllow = _qsettings.AllowReleasing.GetValue()
                && !items.Any(item => item.Reason == AppBlockReason.AdminBlocked);

            return CanAllow && items.Count > 0;

        }

        private void ReloadBlockedAppDescriptions()
        {
            var items = _blockedAppManager.LoadItems();
            // The collection instance is kept and only its contents are replaced, so view bindings
            // to BlockedAppDescriptions stay attached.
            BlockedAppDescriptions.ReplaceRange(items);
        }

        private void ReloadBlockedAppsAsync()
        {
            // The reload that changes the bound collection is routed through the UI action
            // executor instead of running on the thread that raised the event.
            _uiActionExecutor.ExecuteAsync(ReloadBlockedAppDescriptions);
        }
    }

}

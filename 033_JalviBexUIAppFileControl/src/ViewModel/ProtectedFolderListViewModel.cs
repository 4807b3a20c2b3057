/*
 * Shows and edits the list of protected folders. The add, remove and restore-defaults commands are
 * enabled only while settings enable protected folders, and that flag is recomputed whenever the
 * enabling settings refresh. The displayed list is rebuilt from the folder manager whenever it
 * raises ProtectedFoldersChanged, with the reload queued through the UI action executor. Removal
 * detaches that handler during the batch and reloads once afterwards.
 */
using JalviBex.UI.AppFileControl.Helpers;
using JalviBex.UI.AppFileControl.Model;
using JalviBex.Wpf.Commands;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;


namespace JalviBex.UI.AppFileControl.ViewModel
{
    internal class ProtectedFolderListViewModel : Tools.NotifyPropertyChangedBase
    {
        public ProtectedFolderListViewModel(
            ProtectedFolderManager protectedFolderManager, 
            ProtectedFolderValidator protectedFolderValidator,
            ProtectedFoldersEnablingSettings protectedFoldersEnablingSettings,
            IUserInputStringRequester folderToProtectRequester,
            ProtectedFoldersDialogServices protectedFoldersDialogServices,
            IFileSystemServices fileSystemServices,
            IUiActionExecutor uiActionExecutor,
            IProgressDialog progressDialog)
        {
            _protectedFolderManager = protectedFolderManager;
            _protectedFolderValidator = protectedFolderValidator;
            _protectedFoldersEnablingSettings = protectedFoldersEnablingSettings;
            _folderToProtectRequester = folderToProtectRequester;
            _protectedFoldersDialogServices = protectedFoldersDialogServices;
            _fileSystemServices = fileSystemServices;
            _uiActionExecutor = uiActionExecutor;
            _progressDialog = progressDialog;

            ProtectedFolders = new ObservableCollection<ProtectedFolder>();
            AddProtectedFolderCommand = new RelayCommand(_ => OnAddProtectedFolder(), _ => CanAddNewFolders());
            RemoveProtectedFoldersCommand = new RelayCommand(OnRemoveProtectedFolders, parameter => AreProtectedFoldersEnabled && AreRemovableItemsSelected(parameter));
            RestoreDefaultsCommand = new RelayCommand(_ => OnRestoreDefaults(), _ => CanRestoreDefaults());
            protectedFoldersEnablingSettings.Refreshed += SetProtectedFoldersEnabledStatusAsync;
            SetProtectedFoldersEnabledStatus();
            SubscribeAndReload();
        }

        private void SubscribeAndReload()
        {
            // The handler is attached before loading, so a change raised during the load triggers
            // one more reload instead of being missed.
            _protectedFolderManager.ProtectedFoldersChanged += ReloadProtectedFoldersAsync;
            ReloadProtectedFolders();
        }

        private void Unsubscribe()
        {
            _protectedFolderManager.ProtectedFoldersChanged -= ReloadProtectedFoldersAsync;
        }

        public bool AreProtectedFoldersEnabled
        {
            get { return _areProtectedFoldersEnabled; }
            set { Set(ref _areProtectedFoldersEnabled, value); }
        }

        public ObservableCollection<ProtectedFolder> ProtectedFolders { get; }
        public ICommand AddProtectedFolderCommand { get; }
        public ICommand RemoveProtectedFoldersCommand { get; }
        public ICommand RestoreDefaultsCommand { get; }

        private void OnAddProtectedFolder()
        {
            // A false return from the requester ends the command with no action. A blank path, or
            // one that is not an existing directory, is also dropped without any message.
            if (_folderToProtectRequester.RequestString(out string folderPath))
            {
                if (string.IsNullOrWhiteSpace(folderPath) || !_fileSystemServices.DirectoryExists(folderPath))
                {
                    return;
                }

                // Only unsafe paths get feedback, through the dialog services.
                if (!_protectedFolderValidator.IsSafePathToProtect(folderPath))
                {
                    _protectedFoldersDialogServices.ReportUnsafeFolder(folderPath);
                    return;
                }
                
                // The list is not changed here; it is refreshed when the manager raises
                // ProtectedFoldersChanged.
                _protectedFolderManager.ProtectFolder(folderPath);
            }
        }

        /// <summary>
        /// The command parameter is cast to a non-generic IList and wrapped as a typed read-only
        /// list of ProtectedFolder.
        /// </summary>
        private static IReadOnlyList<ProtectedFolder> FromParameter(object parameter) =>
            new FastGenericReadOnlyList<ProtectedFolder>((System.Collections.IList)parameter);

        private void OnRemoveProtectedFolders(object parameter)
        {
            var items = FromParameter(parameter);
            // Change notifications are detached while folders are unprotected, so no reloads
            // happen during the batch. The ScopeGuard given SubscribeAndReload is disposed when
            // the using block ends, even if starting the batch throws, and that re-attaches the
            // handler and reloads the list once.
            Unsubscribe();
            using (new Tools.ScopeGuard(SubscribeAndReload))
            {
                _progressDialog.RunAsyncBatch(
                    new AsyncBatch<string>(
                        items.Where(i => !i.IsAdminControllable).Select(i => i.FullPath),
                        _protectedFolderManager.UnprotectFolder));
            }
        }

        private void OnRestoreDefaults()
        {
            if (_protectedFoldersDialogServices.ConfirmRestoreDefaults())
            {
                _protectedFolderManager.RestoreDefaults();
            }
        }

        private bool AreRemovableItemsSelected(object parameter)
        {
            var items = FromParameter(parameter);

            // An empty selection, or one that contains any admin-controllable folder, disables
            // removal. For example, 3 selected folders with 1 admin-controllable gives false.
            return items.Count > 0 && !items.Any(i => i.IsAdminControllable);
        }

        private bool CanAddNewFolders() => AreProtectedFoldersEnabled && _protectedFolderManager.CanAddNewFolders();
        private bool CanRestoreDefaults() => AreProtectedFoldersEnabled && _protectedFolderManager.CanRestoreDefaults();

        private void ReloadProtectedFolders()
        {
            var newItems = _protectedFolderManager.LoadItems();

            ProtectedFolders.ReplaceRange(newItems);
        }
        
        private void ReloadProtectedFoldersAsync() =>
            _uiActionExecutor.ExecuteAsync(ReloadProtectedFolders);

        private void SetProtectedFoldersEnabledStatus()
        {
            bool accessControlEnabled = _protectedFoldersEnablingSettings.AccessControlEnabled.GetValue();
            bool deepGuardEnabled = _protectedFoldersEnablingSettings.DeepGuardEnabled.GetValue();
            bool advancedBehaviorBlockingEnabled = _protectedFoldersEnablingSettings.AdvancedBehaviorBlockingEnabled.GetValue();
            
            // Enabled when access control is on, or when DeepGuard and advanced behavior blocking
            // are both on. For example, DeepGuard on with blocking and access control off gives
            // false.
            AreProtectedFoldersEnabled = accessControlEnabled || (deepGuardEnabled && advancedBehaviorBlockingEnabled);
        }

        /// <summary>
        /// Only queues the recomputation. The flag, and with it all three commands' checks, change
        /// when the executor runs it.
        /// </summary>
        private void SetProtectedFoldersEnabledStatusAsync() =>
            _uiActionExecutor.ExecuteAsync(SetProtectedFoldersEnabledStatus);
        
        private readonly ProtectedFolderManager _protectedFolderManager;
        private readonly ProtectedFolderValidator _protectedFolderValidator;
        private readonly ProtectedFoldersEnablingSettings _protectedFoldersEnablingSettings;
        private readonly IUserInputStringRequester _folderToProtectRequester;
        private readonly ProtectedFoldersDialogServices _protectedFoldersDialogServices;
        private readonly IFileSystemServices _fileSystemServices;
        private readonly IUiActionExecutor _uiActionExecutor;
        private readonly IProgressDialog _progressDialog;
        private bool _areProtectedFoldersEnabled;
    }
}

/*
 * Holds the view models for each tab of the main window, the selected tab index and a flag telling
 * whether protected folders are activated. The flag is computed once in the constructor and again
 * each time the activation settings raise Refreshed. That recomputation is queued through the UI
 * action executor.
 */
using JalviBex.UI.AppFileControl.Helpers;
using JalviBex.UI.AppFileControl.Model;
using System.Diagnostics.CodeAnalysis;

namespace JalviBex.UI.AppFileControl.ViewModel
{
    internal class MainWindowViewModel : Tools.NotifyPropertyChangedBase
    {
        public MainWindowViewModel(
            DataGuardVaultsViewModel dataGuardVaultViewModel,
            QuarantineItemListViewModel quarantineListViewModel,
            BlockedAppListViewModel blockedAppListViewModel,
            ExcludedListViewModel excludedListViewModel,
            ProtectedFolderListViewModel protectedFolderListViewModel,
            ProtectedFoldersActivationSettings protectedFoldersActivationSettings,
            IUiActionExecutor uiActionExecutor,
            int selectedTabIndex)
        {
            DataGuardVaultViewModel = dataGuardVaultViewModel;
            QuarantineListViewModel = quarantineListViewModel;
            BlockedAppListViewModel = blockedAppListViewModel;
            ExcludedListViewModel = excludedListViewModel;
            ProtectedFolderListViewModel = protectedFolderListViewModel;
            _protectedFoldersActivationSettings = protectedFoldersActivationSettings;
            _uiActionExecutor = uiActionExecutor;
            _selectedTabIndex = selectedTabIndex;
            // The handler is attached before the first read, so a refresh raised between the two
            // steps still leads to a recomputation.
            _protectedFoldersActivationSettings.Refreshed += SetProtectedFoldersActivatedStatusAsync;
            SetProtectedFoldersActivatedStatus();
        }

        public QuarantineItemListViewModel QuarantineListViewModel { get; }
        public BlockedAppListViewModel BlockedAppListViewModel { get; }
        public ExcludedListViewModel ExcludedListViewModel { get; }
        public ProtectedFolderListViewModel ProtectedFolderListViewModel { get; }
        public DataGuardVaultsViewModel DataGuardVaultViewModel { get; }
        
        
        public int SelectedTabIndex
        {
            get { return _selectedTabIndex; }
            set { Set(ref _selectedTabIndex, value); }
        }

        public bool AreProtectedFoldersActivated
        {
            get { return _areProtectedFoldersActivated; }
            set { Set(ref _areProtectedFoldersActivated, value); }
        }

        /// <summary>
        /// True when either access control or advanced behavior blocking is activated. For example,
        /// access control off with blocking on gives true.
        /// </summary>
        private void SetProtectedFoldersActivatedStatus() =>
            AreProtectedFoldersActivated = _protectedFoldersActivationSettings.AccessControlActivated.GetValue() ||
                                       _protectedFoldersActivationSettings.AdvancedBehaviorBlockingActivated.GetValue();

        /// <summary>
        /// The handler only queues the recomputation with the executor. The property is then set,
        /// and PropertyChanged raised, wherever the executor runs the action.
        /// </summary>
        private void SetProtectedFoldersActivatedStatusAsync() =>
            _uiActionExecutor.ExecuteAsync(SetProtectedFoldersActivatedStatus);


        private readonly ProtectedFoldersActivationSettings _protectedFoldersActivationSettings;
        private readonly IUiActionExecutor _uiActionExecutor;
        private bool _areProtectedFoldersActivated;
        private int _selectedTabIndex;
    }
}

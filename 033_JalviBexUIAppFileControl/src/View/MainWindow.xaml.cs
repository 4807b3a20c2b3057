/*
 * Main window that builds its whole view-model graph by hand while it is being constructed. The
 * graph covers quarantine, blocked-app, exclusion and protected-folder components, which share one
 * caching settings API, one resource loader and one dispatcher-backed UI executor. If the scanning
 * platform cannot be loaded or reached, the process exits before any view model exists. Objects
 * that need releasing are collected in a list and disposed in reverse creation order. A refresh
 * manager polls the settings, including a protection-status value; when that value becomes
 * "AllSecurityDisabled", the window closes itself.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using JalviBex.Api;
using JalviBex.Latebound;
using JalviBex.UI.AppFileControl.Helpers;
using NLog;

namespace JalviBex.UI.AppFileControl.View
{
    /// <summary>
    ///     Interaction logic for MainWindow.xaml
    /// </summary>
    public sealed partial class MainWindow : IDisposable
    {
        private static readonly Logger _logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Filled in creation order: connection handler, quarantine API, vaults view model, refresh
        /// manager. Dispose walks it backwards, so the refresh manager stops first and the
        /// connection handler is released last.
        /// </summary>
        private readonly IList<IDisposable> _disposables = new List<IDisposable>();
        /// <summary>
        /// Kept as a field so OnProtectionStatusChanged can read the latest value when Refreshed
        /// fires.
        /// </summary>
        private SettingValueProvider<string> _protectionStatus;

        public MainWindow(CosmosApi cosmosApi)
        {
            InitializeComponent();
            // ConstructViewModel runs after InitializeComponent because it passes this window as
            // owner to several dialogs and uses its Dispatcher; it may also terminate the process.
            DataContext = ConstructViewModel(cosmosApi);
        }

        public void Dispose()
        {
            foreach (var disposable in _disposables.Reverse())
            { 
                disposable.Dispose(); 
            }
        }

        /// <summary>
        /// Restores a minimized window, then briefly attaches this thread's input queue to that of
        /// the thread owning the current foreground window. While attached, Windows allows
        /// SetForegroundWindow and SetFocus to move focus here.
        /// </summary>
        public void SetForeground()
        {
            this.WindowState = WindowState.Normal;

            var windowHandle = this.GetHandle();
            var foregroundWindow = NativeMethods.GetForegroundWindow();
            var thisThreadId = NativeMethods.GetCurrentThreadId();
            var foregroundThreadId = NativeMethods.GetWindowThreadProcessId(foregroundWindow, IntPtr.Zero);

            NativeMethods.AttachThreadInput(thisThreadId, foregroundThreadId, true);
            NativeMethods.SetForegroundWindow(windowHandle);
            NativeMethods.SetFocus(windowHandle);
            // Detaching right after focusing stops the two threads from keeping a shared input
            // state.
            NativeMethods.AttachThreadInput(thisThreadId, foregroundThreadId, false);
        }

        private object ConstructViewModel(CosmosApi cosmosApi)
        {
            var resourceLoader = new ResourceLoader();
            // Built first, so a missing or unreachable scanning platform ends the process before
            // anything else is created.
            var quarantineApi = ConstructQuarantineApi(resourceLoader);

            // A single caching instance backs every settings wrapper below, so they all read
            // through one cache.
            var cachingSettingsApi = new CachingSettingsApi(new SettingsApi(cosmosApi), true);
            var blockedAppsSettings = new BlockedAppsSettings(cachingSettingsApi);
            var exclusionsSettings = new ExclusionsSettings(cachingSettingsApi);
            var fileSystemServices = new FileSystemServices();
            var networkPathConverter = new LocalToUncPathConverter();

            var excludedItemManager = new ExcludedItemManager(exclusionsSettings, fileSystemServices, networkPathConverter);
            var blockedAppManager = new BlockedAppManager(blockedAppsSettings, excludedItemManager, fileSystemServices);
            // The excluded-item manager is shared by the blocked-app and quarantine managers, so
            // all three work on the same exclusion state.
            var quarantineItemManager = new QuarantineItemManager(quarantineApi, excludedItemManager, blockedAppManager);

            var submissionDialog = new ItemSubmissionDialog(quarantineItemManager, resourceLoader, this);
            var quarantineSettings = new QuarantineSettings(cachingSettingsApi);
            var quarantineConfirmationPassword = new QuarantineConfirmationPassword(resourceLoader, quarantineSettings);
            // This dialog gets the window as its owner, unlike the one in ConstructQuarantineApi,
            // which is created with only a resource loader.
            var confirmationDialog = new ConfirmationDialog(resourceLoader, this, quarantineConfirmationPassword);
            var quarantineDialogServices = new QuarantineDialogServices(confirmationDialog, resourceLoader, quarantineConfirmationPassword, fileSystemServices);

            // All view models share this executor bound to the window's Dispatcher.
            var uiActionExecutor = new UiActionExecutor(Dispatcher);
            var uriLauncher = new UriLauncher();
            var progressDialog = new ProgressDialog(uiActionExecutor, resourceLoader, this);

            var quarantineItemListViewModel = new ViewModel.QuarantineItemListViewModel(quarantineItemManager, quarantineSettings, quarantineDialogServices, 
                submissionDialog, uiActionExecutor, resourceLoader, uriLauncher, progressDialog, excludedItemManager);

            var blockedAppsDialogServices = new BlockedAppsDialogServices(confirmationDialog, resourceLoader);
            var blockedAppListViewModel = new ViewModel.BlockedAppListViewModel(blockedAppManager, blockedAppsDialogServices, uiActionExecutor, quarantineSettings, progressDialog);

            var exclusionRequestDialog = new ExclusionRequestDialog(this);
            var excludedItemListViewModel = new ViewModel.ExcludedListViewModel(excludedItemManager, exclusionRequestDialog, uiActionExecutor, progressDialog);

            var protectedFolderSettings = new ProtectedFolderSettings(cachingSettingsApi, new SettingsRestorer(cosmosApi));
            var protectedFolderManager = new ProtectedFolderManager(protectedFolderSettings);
            var protectedFolderValidator = new ProtectedFolderValidator(cachingSettingsApi, fileSystemServices);
            var protectedFolderEnablingSettings = new ProtectedFoldersEnablingSettings(cachingSettingsApi);
            var folderRequestDialog = new FolderPathRequester(this);
            var protectedFoldersDialogServices = new ProtectedFoldersDialogServices(confirmationDialog, resourceLoader);

            var protectedFolderListViewModel = new ViewModel.ProtectedFolderListViewModel(protectedFolderManager, protectedFolderValidator, protectedFolderEnablingSettings, 
                folderRequestDialog, protectedFoldersDialogServices, fileSystemServices, uiActionExecutor, progressDialog);

            var protectedFoldersActivationSettings = new ProtectedFoldersActivationSettings(cachingSettingsApi);

            _protectionStatus = new SettingValueProvider<string>(cachingSettingsApi, "status.windows.av.computer_security_protection_status");
            // Subscribed before the refresh manager is created, so no refresh of this value goes
            // unhandled.
            _protectionStatus.Refreshed += OnProtectionStatusChanged;

            var dataGuardVaultsViewModel = new ViewModel.DataGuardVaultsViewModel(cachingSettingsApi);
            _disposables.Add(dataGuardVaultsViewModel);

            // Receives a refresh-period setting key, a one-second TimeSpan, and every settings
            // object it refreshes, including the protection-status provider.
            var refreshables = new RefreshablesManager(cachingSettingsApi, "status.windows.app_file_control_ui.settings_refresh_period", TimeSpan.FromSeconds(1),
                quarantineSettings, exclusionsSettings, blockedAppsSettings, protectedFolderSettings, protectedFolderEnablingSettings, protectedFoldersActivationSettings, _protectionStatus);

            _disposables.Add(refreshables);

            // The initially selected tab index is taken from the process command-line arguments.
            return new ViewModel.MainWindowViewModel(dataGuardVaultsViewModel, quarantineItemListViewModel, blockedAppListViewModel, excludedItemListViewModel,
                protectedFolderListViewModel, protectedFoldersActivationSettings, uiActionExecutor, ProgramOptions.GetSelectedTabIndex(Environment.GetCommandLineArgs()));
        }

        /// <summary>
        /// Creates a connection handler and passes its state-change callback to the QuarantineApi,
        /// then blocks up to 10 seconds for a connection. If the DLL fails to load or the wait
        /// times out, the error is logged and reported through an ownerless dialog, and the process
        /// exits with code 1. ScanApiExceptions with other error codes propagate to the caller.
        /// </summary>
        private QuarantineApi ConstructQuarantineApi(IResourceLoader resourceLoader)
        {
            var dialog = new ConfirmationDialog(resourceLoader);
            var dialogServices = new AppDialogServices(dialog, resourceLoader);

            var connectionHandler = new SpApiConnectionHandler();
            // Added before the API, so reverse disposal releases the API first and the handler
            // after it.
            _disposables.Add(connectionHandler);

            // Initialised to null because the compiler does not know Environment.Exit never
            // returns, so the variable would otherwise not be definitely assigned.
            QuarantineApi quarantineApi = null;
            try
            {
                quarantineApi = new QuarantineApi(connectionHandler.OnConnectionStateChanged);
            }
            catch (ScanApiException ex) when (ex.ErrorCode == ScanApiError.CannotLoadDll)
            {
                _logger.Error("Failed to load the scanning plaform dll.");
                dialogServices.ReportScanningPlatformError();
                Environment.Exit(1);
            }
            _disposables.Add(quarantineApi);

            try
            {
                connectionHandler.WaitForConnection(TimeSpan.FromSeconds(10));
            }
            catch (TimeoutException)
            {
                _logger.Error("Timed out while waiting for connection to the scanning platform.");
                dialogServices.ReportScanningPlatformError();
                Environment.Exit(1);
            }

            return quarantineApi;
        }

        private void OnHelpExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            // Uses the first merged dictionary whose exact runtime type is Resources; subclasses
            // do not match. It stops at that dictionary whether or not it has a Manager.
            foreach (var mergedDictionary in Resources.MergedDictionaries)
            {
                if (mergedDictionary.GetType() != typeof(Resources))
                    continue;

                if ((mergedDictionary as Resources)?.Manager == null) 
                    return;

                (mergedDictionary as Resources)?.Manager?.ShowHelp("IDHELP_DIA_APPCTRL");

                return;
            }
        }

        private void OnCloseExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            Close();
        }

        private void OnProtectionStatusChanged()
        {
            // Invoke runs Close on the window's own thread, whichever thread raised Refreshed.
            if (_protectionStatus.GetValue() == "AllSecurityDisabled")
            {
                _logger.Info("All security disabled, closing");
                Dispatcher.Invoke(Close);
            }
        }
    }
}

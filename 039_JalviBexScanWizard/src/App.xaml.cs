/*
 * Bootstraps the scan wizard application. The constructor reads a registry debug flag.
 * InitializeScanningParameters then parses command-line options and branches on the UI mode. In
 * the wizard mode it loads the subscription state and scan settings from the settings store into
 * ScanAPIConfig. InitializeScanApi is a separate step that creates the update preventer and the
 * scan API connection, and it records a message ID in FatalErrorMessageId rather than throwing
 * when something fails. On startup the main window is created and brought forward; on exit,
 * objects registered through AddDisposable are disposed first, then the preventer, the scan API
 * and the connection handler.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using Microsoft.Win32;
using NLog;
using JalviBex.Api;
using JalviBex.Tools;
using JalviBex.ScanWizard.View;

namespace JalviBex.ScanWizard
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application, IDisposable
    {
        #region Public and properties
        public JalviBex.Api.ScanApi ScanAPI { get; set; }
        public ProgramOptions Options { get; set; }
        public ScanApiConfig ScanAPIConfig { get; set; } = new ScanApiConfig();
        public ScanningTaskData ScanTaskData { get; set; } = new ScanningTaskData();
        public bool SendReportToDataPipeline { get; set; }
        public ProductUpdatePreventer ProductUpdatePreventer { get; private set; }
        public bool DisableAnimationRendering { get; private set; }
        public string FatalErrorMessageId { get; private set; }

        #endregion

        #region Public functions

        public App()
        {
            // Runs in the constructor, so DisableAnimationRendering is already set before
            // ApplicationStartup creates the main window.
            ReadDebugSettings();
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Releases in a fixed order: the update preventer, then the scan API, then the connection
        /// handler whose callback the scan API was built with. The handler field is readonly and
        /// created with the instance, so it needs no null check. The two properties do need one,
        /// because they stay null if InitializeScanApi never ran.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                this.ProductUpdatePreventer?.Dispose();
                ScanAPI?.Dispose();
                _scanApiConnectionHandler.Dispose();                
            }
        }

        /// <summary>
        /// Initialises Scan Api with correct type (Manual or DART) or exits the program
        /// </summary>
        public bool InitializeScanningParameters(string[] args)
        {
            // Starts true so that modes doing no initialization work report success.
            bool initializationSucceed = true;

            Options = new ProgramOptions(args);

            if (Options.UIMode == ProgramOptions.ScanMode.ScanWizard)
            {
                // The assignment inside the condition keeps the wizard result for the return value
                // and sends telemetry only on success. An expired subscription also counts as
                // success here.
                if (initializationSucceed = InitializeScanWizard())
                {
                    SendScanTelemetry();
                }
            }
            else if (Options.UIMode == ProgramOptions.ScanMode.ExcludeApps)
            {
                // ScanApi is not needed in these modes
                if (!GroupMembership.IsAdministrator())
                {
                    _logger.Error("Cannot do exclusions without admin rights. Exiting");
                    // Requests shutdown with exit code 1; the method itself carries on and returns
                    // true for this mode.
                    Application.Current.Shutdown(1);
                }
            }
            else
            {
                // Any other mode goes through InitializeDART, which returns true unconditionally.
                initializationSucceed = InitializeDART();
            }

            return initializationSucceed;
        }

        /// <summary>
        /// Creates the preventer first because its OnScanProgress handler is attached to the scan
        /// API's progress event further down. A ScanApiException is logged and turned into
        /// FatalErrorMessageId; other exception types propagate to the caller.
        /// </summary>
        public void InitializeScanApi()
        {
            try
            {
                ProductUpdatePreventer = new ProductUpdatePreventer();

                // Passes the connection handler's callback so connection state changes reach it;
                // the same handler is then waited on for up to the timeout, and a false result is
                // treated as a failed connection.
                ScanAPI = new JalviBex.Api.ScanApi(_scanApiConnectionHandler.OnConnectionStateChanged);

                if (!_scanApiConnectionHandler.WaitForConnection(_initialConnectionTimeout))
                {
                    // Seconds is the seconds component of the TimeSpan; with the 10-second value
                    // this logs 10.
                    _logger.Error($"Failed to connect to Scan API in {_initialConnectionTimeout.Seconds} seconds");
                    FatalErrorMessageId = "ScanWizard.CannotStartDescription";
                }

                // Also reached after a connection timeout: the message ID is set, but the progress
                // subscription and listening still go ahead.
                ScanAPI.OnProgress += ProductUpdatePreventer.OnScanProgress;

                ProductUpdatePreventer.StartListening();
            }
            catch (ScanApiException exception)
            {
                _logger.Error($"Failed to initalize scan api {exception.ErrorCode}");
                FatalErrorMessageId = "ScanWizard.CannotStartDescription";
            }
        }

        /// <summary>
        /// Registered objects are disposed in OnExit, before the App's own Dispose runs.
        /// </summary>
        public void AddDisposable(IDisposable disposable)
        {
            _disposables.Add(disposable);
        }

        #endregion

        #region Private functions

        private bool InitializeScanWizard()
        {
            try
            {
                // The CosmosApi instance lives only for this block; both settings reads and
                // InitializeScanAPIConfig run inside it before it is disposed.
                using (var cosmos = new CosmosApi(CosmosScope.System, "ScanWizard"))
                {
                    ISettings cosmosSettings = new SettingsApi(cosmos);
                    bool manualScan_sub_valid = cosmosSettings.GetValue<bool>("status.windows.secl.subscription.valid");

                    if (!manualScan_sub_valid)
                    {
                        _logger.Info("License has expired, scanning disabled");
                        // Returns true rather than false, so startup proceeds and the caller still
                        // sends telemetry, but the scan configuration is not built.
                        FatalErrorMessageId = "ScanWizard.NoSubscriptionDescription";
                        return true;
                    }

                    SendReportToDataPipeline = cosmosSettings.GetValue<bool>("windows.datapipeline.scanning_reports.enabled", false);

                    return InitializeScanAPIConfig(cosmosSettings);
                }
            }
            catch (Exception exception)
            {
                // Any failure while reading settings, including one thrown from
                // InitializeScanAPIConfig, is logged as fatal and reported as a failed
                // initialization.
                _logger.Fatal(exception);
                return false;
            }
        }

        /// <summary>
        /// Copies the scan type from the command line, then fills the rest from settings, each with
        /// a default for a missing key; priority, known-types-only and archive scanning default to
        /// true.
        /// </summary>
        private bool InitializeScanAPIConfig(ISettings settings)
        {            
            ScanAPIConfig.ScanType = Options.ScanningType;

            if (ScanAPIConfig.ScanType == ScanApiScanType.Folder)
            {
                // A folder scan with no targets is the only case in which this method fails.
                if (Options.Targets.Count == 0)
                {
                    _logger.Error("Scan type is folder, but no targets provided!");
                    return false;
                }

                // Copies the list, so later changes to Options.Targets do not alter the
                // configuration.
                ScanAPIConfig.PathsToScan = new List<string>(Options.Targets);
            }

            ScanAPIConfig.HighPriorityScanning = settings.GetValue<bool>("windows.manual_scanning.priority", true);
            ScanAPIConfig.ScanOnlyKnownFileTypes = settings.GetValue<bool>("windows.manual_scanning.scan_only_known_file_types", true);
            ScanAPIConfig.ScanInsideCompressedFiles = settings.GetValue<bool>("windows.manual_scanning.scan_inside_archives", true);
            ScanAPIConfig.InfectionCallbackLimit = 1000; 
            
            var valueFromSettings = settings.GetValue<string>("windows.manual_scanning.action_on_infection", "");
            // Matching is exact and case-sensitive. A missing key or an unknown value maps to
            // Empty.
            switch (valueFromSettings)
            {
                case "delete_automatically":
                    ScanAPIConfig.AutomaticCleaningAction = ScanApiCleaningAction.DeleteAutomatically;
                    break;

                case "rename_automatically": // Isolate
                    ScanAPIConfig.AutomaticCleaningAction = ScanApiCleaningAction.RenameAutomatically;
                    break;

                case "clean_automatically":
                    ScanAPIConfig.AutomaticCleaningAction = ScanApiCleaningAction.CleanAutomatically;
                    break;

                case "quarantine_automatically":
                    ScanAPIConfig.AutomaticCleaningAction = ScanApiCleaningAction.QuarantineAutomatically;
                    break;

                case "ask_after_scan":
                    ScanAPIConfig.AutomaticCleaningAction = ScanApiCleaningAction.AskAfterScan;
                    break;

                case "report_only": // Detect Only
                    ScanAPIConfig.AutomaticCleaningAction = ScanApiCleaningAction.ReportOnly;
                    break;

                default:
                    ScanAPIConfig.AutomaticCleaningAction = ScanApiCleaningAction.Empty;
                    break;
            }

            // Each extension list takes effect only when its enabled flag is true; otherwise an
            // empty string is stored and logged. For example, a non-empty included list with its
            // flag false yields an empty IncludedExtensions.
            var whitelist = settings.GetValue<string>("windows.manual_scanning.included_extensions", "");
            var whitelistEnabled = settings.GetValue<bool>("windows.manual_scanning.scan_only_included_extensions_enabled", false);
            ScanAPIConfig.IncludedExtensions = whitelistEnabled ? whitelist : "";
            _logger.Info("Included extensions list: " + ScanAPIConfig.IncludedExtensions);

            var blacklist = settings.GetValue<string>("windows.manual_scanning.excluded_extensions", "");
            var blacklistEnabled = settings.GetValue<bool>("windows.manual_scanning.excluded_extensions_enabled", false);
            ScanAPIConfig.ExcludedExtensions = blacklistEnabled ? blacklist : "";
            _logger.Info("Excluded extensions list: " + ScanAPIConfig.ExcludedExtensions);
            
            return true;
        }

        private static bool InitializeDART()
        {
            return true;
        }

        /// <summary>
        /// Maps the three scan types to event names; any other scan type leaves eventName null and
        /// nothing is sent. A DatapipelineApi instance is created per call and disposed right after
        /// the single event.
        /// </summary>
        private void SendScanTelemetry()
        {
            string eventName = null;

            switch (Options.ScanningType)
            {
                case ScanApiScanType.Full:
                    eventName = "scan_full_computer_event";
                    break;
                case ScanApiScanType.Quick:
                    eventName = "scan_virus_and_spyware_event";
                    break;
                case ScanApiScanType.Folder:
                    eventName = "scan_chosen_target_event";
                    break;
            }

            if (!string.IsNullOrEmpty(eventName))
            {
                using (var api = new DatapipelineApi())
                {
                    api.ApplicationAction(eventName);
                }
            }             
        }

        #endregion


        #region Overrides

        /// <summary>
        /// Cleanup sits in finally so it runs even if base.OnExit throws. Registered disposables go
        /// first; the list is then cleared so a later pass cannot dispose them again, and the App's
        /// own Dispose runs last.
        /// </summary>
        protected override void OnExit(ExitEventArgs e)
        {
            try
            {
                base.OnExit(e);
            }
            finally
            {
                foreach (var disposable in _disposables)
                {
                    disposable.Dispose();
                }
                _disposables.Clear();

                Dispose();
            }
        }

        /// <summary>
        /// Reads the 32-bit registry view of HKLM. A missing key or a value of 0 leaves animation
        /// enabled, and only exactly 1 disables it, so a value of 2 also leaves it enabled.
        /// </summary>
        private void ReadDebugSettings()
        {
            using (var hklm = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32))
            {
                var fileLoggingKey = hklm?.OpenSubKey(@"Software\JalviBex_Debug\OneClient");

                int val = 0;
                if (fileLoggingKey != null)
                {
                    val = (int)fileLoggingKey.GetValue("DisableScanWizardAnimation", 0);
                }
                DisableAnimationRendering = (val == 1);
            }
        }

        #endregion
        #region Private and protected

        /// <summary>
        /// Used both as the wait limit in InitializeScanApi and in its timeout log message.
        /// </summary>
        private TimeSpan _initialConnectionTimeout = TimeSpan.FromSeconds(10);
        private readonly ScanApiHandlers.ConnectionHandler _scanApiConnectionHandler = new ScanApiHandlers.ConnectionHandler();
        private readonly List<IDisposable> _disposables = new List<IDisposable>();
        private static readonly Logger _logger = LogManager.GetCurrentClassLogger();
        #endregion

        private MainWindow _mainWindow;

        /// <summary>
        /// Assigns the window to Application.MainWindow before showing it, making it the
        /// application's main window.
        /// </summary>
        private void ApplicationStartup(object sender, StartupEventArgs e)
        {
            _mainWindow = new MainWindow();
            this.MainWindow = _mainWindow;
            _mainWindow.Show();
            _mainWindow.Activate(); // Make sure scan wizard gets focus and is visible / not hidden behind main GUI header area.
            _logger.Debug("BringToForeground in ApplicationStartup");
            _mainWindow.BringToForeground();
        }
    }
}

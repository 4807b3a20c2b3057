/*
 * Runs a single-instance settings application. At startup a second instance sends its tab options
 * to the running one by copy-data message, asks it to come forward, and quits. The first instance
 * opens per-user and system settings stores, shows the main window with a splash view, and then
 * builds the main view from both stores. Dispose releases the window, both stores and the guard in
 * that order, and nulls each field so a repeated call does nothing.
 */
using JalviBex.Api;
using JalviBex.Logging;
using JalviBex.Tools;
using System;
using System.Reflection;
using System.Windows;
using System.Windows.Media;
using JalviBex.Settings.UI;

namespace JalviBex.Gui.Settings
{
	/// <summary>
	/// Interaction logic for App.xaml
	/// </summary>
	public sealed partial class App : IDisposable
	{
        /// <summary>
        /// Tag for the copy-data message that carries tab options; the sender here and the hook in
        /// MainWindow must use the same value.
        /// </summary>
        public const uint SYVOTRA_USERDATA_ID = 0x66736563;
        
	    public App()
	    {
            // Names both settings stores, so each launch of the same executable opens the same
            // stores.
            _name = Assembly.GetEntryAssembly().GetName().Name;

            InitializeComponent();
	    }
        #region Private Properties

        private string Name => _name;

        #endregion Private Properties 
        #region Event Handlers

        private void ApplicationStartup(object sender, StartupEventArgs e)
	    {
	        AppDomain.CurrentDomain.UnhandledException += UnhandledException;
	        AppDomain.CurrentDomain.AssemblyResolve += CurrentDomain_AssemblyResolve;
            
            var programOptions = new ProgramOptions(e.Args);
	        
            // Separate guard names keep an elevated instance and a normal one from treating each
            // other as already running.
            if (IsAdministrator())
            {
                _guard = new SingleInstanceGuard("EE5A2ECC118540C3A6512AA475bA2265");
            }
            else
            {
                _guard = new SingleInstanceGuard("BD74645ABC9C4B71A93F714BFD802CA5");
            }
            

	        if (_guard.IsFirstInstance == false)
		    {
                _logger.Debug("An instance of this application is already running");
                // The text comes from ProgramOptions.ToString, e.g. "/SelectedTab=Net", and
                // MainWindow.OnSelectTabRequest parses it back.
                WindowMessages.SendCopyData(
                    SYVOTRA_USERDATA_ID,
                    programOptions.ToString());
                _guard.SendActivateRequest();
                Shutdown();
				// Shutdown does not end this handler, so without the return the duplicate would go
				// on to open stores and show a window.
				return;
            }

            _logger.Debug("First instance created");
		    _guard.Activated += ActivatedRequestHandler;

            if (Machine.IsVirtualMachine())
		    {
		        // Disable GPU acceleration in VMs
                RenderOptions.ProcessRenderMode = System.Windows.Interop.RenderMode.SoftwareOnly;
		    }

            // Setup settings storage and optimize them
            try
            {
                _userCosmos = new CosmosApi(CosmosScope.CurrentUser, Name);
                _systemCosmos = new CosmosApi(CosmosScope.System, Name);
            }
            catch (Exception ex)
            {
                _logger.Fatal(ex);
                // No view can be built without both stores, so the failure is logged and the
                // application ends.
                Shutdown();
                return;
            }

		    var userSettings = new CachingSettingsApi(new SettingsApi(_userCosmos), true);
            _mainWindow = new MainWindow(userSettings);
	        MainWindow = _mainWindow;
	        _mainWindow.ShowSplashView();
            _mainWindow.Show();
            _mainWindow.Activate();

            var systemSettings = new CachingSettingsApi(new SettingsApi(_systemCosmos), true);
	        // Both wrappers go to the main view, whose constructor loads the plugins with them.
	        _mainWindow.ShowMainView(systemSettings, userSettings);
            // An empty or unknown tab name leaves the selection made by the main view's
            // constructor.
            _mainWindow.SelectTab(programOptions.SelectedTab, programOptions.SelectedTabParams);
		}

        private Assembly CurrentDomain_AssemblyResolve(object sender, ResolveEventArgs args)
        {
            _logger.Debug($"Failed to load '{args.Name}', requesting assembly '{args.RequestingAssembly}'");
            // Returning null leaves the load failure in place; the handler only records what was
            // missing.
            return null;
        }

        #endregion Event Handlers
        #region Public Instance Methods

        public void Dispose()
        {
            // The window goes first because its views hold settings wrappers built on the two
            // stores released after it.
            if(_mainWindow is not null)
            {
                _mainWindow.Dispose();
                _mainWindow = null;
            }
            if(_systemCosmos is not null)
            {
                _systemCosmos.Dispose();
                _systemCosmos = null;
            }
            if(_userCosmos is not null)
            {
                _userCosmos.Dispose();
                _userCosmos = null;
            }
            if(_guard is not null)
            {
                _guard.Dispose();
                _guard = null;
            }
        }
        #endregion Public Instance Methods
        #region Private Instance Methods

        private void ActivatedRequestHandler(object sender, EventArgs e)
        {
            _logger.Trace("Main window activation requested");
            _mainWindow.BringToForeground();
        }

        private void UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            _logger.Fatal(e.ExceptionObject as Exception, "Unhandled exception dispatched to domain handler");
        }

        private bool IsAdministrator()
        {
            return GroupMembership.IsAdministrator();
        }
        #endregion Private Instance Methods
        #region Private Instance Fields

        // List the globally used objects here.
        private static NLog.Logger _logger = NLog.LogManager.GetCurrentClassLogger();
        private readonly string _name;
        private SingleInstanceGuard _guard;
        private CosmosApi _systemCosmos;
        private CosmosApi _userCosmos;
        private MainWindow _mainWindow;

	    #endregion Private Instance Fields
    }
		
}

/*
 * Starts the WPF application and chooses one of four work modes from the parsed command line.
 * ApplicationStartup builds ProgramOptions and calls a Run method for that mode. Three of these
 * methods show a window; the elevate-to-exclude one relaunches the program elevated and waits for
 * it. The select, remove and elevate-to-exclude modes take a single-instance guard first, but the
 * elevated exclude dialog does not. Every failure path hands ReturnCode.Error to ReturnCodeSetter,
 * and Dispose releases the guard.
 */
using JalviBex.Tools;
using NLog;
using System;
using System.Reflection;
using System.Windows;

namespace JalviBex.ActionOnInfectionUI
{
    public partial class App : IDisposable
    {
        public App()
        {
            // Both handlers are attached before InitializeComponent, so failures and missed
            // assembly loads while it runs are already logged.
            AppDomain.CurrentDomain.UnhandledException += UnhandledException;
            AppDomain.CurrentDomain.AssemblyResolve += CurrentDomain_AssemblyResolve;

            InitializeComponent();
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Only the managed guard is released. With disposing false nothing happens, and clearing
        /// the field makes a second Dispose a no-op.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing && _guard != null)
            {
                _guard.Dispose();
                _guard = null;
            }
        }

        /// <summary>
        /// Returns true only for the first instance, which then listens for activation requests. A
        /// later instance asks the first one to come forward, reports Error and returns false, so
        /// its caller shows nothing.
        /// </summary>
        private bool RunSingleInstance()
        {
            // The identifier is a fixed string, so every instance of this program contends for the
            // same guard.
            _guard = new SingleInstanceGuard("AE1C0CD336204D3C85CC9B469035DE1A");
            if (!_guard.IsFirstInstance)
            {
                _logger.Warn("An instance of this application is already running");
                _guard.SendActivateRequest();
                ReturnCodeSetter.ExitWithReturnCode(ReturnCode.Error);
                return false;
            }

            _logger.Debug("First instance created");
            _guard.Activated += ActivatedRequestHandler;

            return true;
        }

        private void ShowMainWindow()
        {
            _mainWindow.Show();
            _mainWindow.Activate();
            _mainWindow.BringToForeground();
        }

        private void RunInSelectMode(ProgramOptions options)
        {
            _logger.Info("Run in select mode");
            if (!RunSingleInstance())
            {
                return;
            }

            _mainWindow = new MainWindowView(options);
            ShowMainWindow();
        }

        private void RunInRemoveDialogMode(ProgramOptions options)
        {
            _logger.Info("Run in remove dialog mode");
            if (!RunSingleInstance())
            {
                return;
            }

            _mainWindow = new RemoveMainWindowView(options);
            ShowMainWindow();
        }

        /// <summary>
        /// There is no single-instance check here. This mode is the elevated child that
        /// Excluder.RunInExcludeMode launches from an instance that already holds the guard and is
        /// waiting for it. Without admin rights it reports Error and shows no window.
        /// </summary>
        private void RunInExcludeDialogMode(ProgramOptions options)
        {
            _logger.Info("Run in exclude dialog mode");
            if (!GroupMembership.IsAdministrator())
            {
                _logger.Error("Cannot exclude without admin rights");
                ReturnCodeSetter.ExitWithReturnCode(ReturnCode.Error);
                return;
            }

            _mainWindow = new ExcludeMainWindowView(options);
            ShowMainWindow();
        }

        private void RunInElevateToExcludeMode(ProgramOptions options)
        {
            _logger.Info("Run in elevate to exclude mode");
            if (!RunSingleInstance())
            {
                return;
            }

            // Blocks until the elevated child exits, then passes its ReturnCode on. No window is
            // created here, so _mainWindow stays null.
            ReturnCodeSetter.ExitWithReturnCode(Excluder.RunInExcludeMode(options.InfectionJson));
        }

        private void ApplicationStartup(object sender, StartupEventArgs e)
        {
            try
            {
                // A malformed infection JSON makes this constructor throw, and the catch below
                // reports it as Error.
                var options = new ProgramOptions(e.Args);
                switch (options.WorkMode)
                {
                    case WorkMode.SelectDialog:
                        RunInSelectMode(options);
                        break;
                    case WorkMode.RemoveDialog:
                        RunInRemoveDialogMode(options);
                        break;
                    case WorkMode.ExcludeDialog:
                        RunInExcludeDialogMode(options);
                        break;
                    case WorkMode.ElevateToExclude:
                        RunInElevateToExcludeMode(options);
                        break;
                    // Reached for any WorkMode not handled above.
                    default:
                        _logger.Error("Incorrect command line arguments");
                        ReturnCodeSetter.ExitWithReturnCode(ReturnCode.Error);
                        break;
                }
            }
            catch (Exception exception)
            {
                _logger.Error(exception, "Can't initialize main window");
                ReturnCodeSetter.ExitWithReturnCode(ReturnCode.Error);
            }
        }

        private void UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            _logger.Fatal(e.ExceptionObject as Exception, "Unhandled exception dispatched to domain handler");
        }

        /// <summary>
        /// Only logs; returning null leaves the failed resolve to the runtime. Names containing
        /// ".resources" are not logged, because satellite resource lookups routinely miss for
        /// cultures that have no resource assembly.
        /// </summary>
        private Assembly CurrentDomain_AssemblyResolve(object sender, ResolveEventArgs args)
        {
            if (!args.Name.Contains(".resources"))
            {
                _logger.Error(string.Format("Failed to load {0}, requesting assembly {1}", args.Name, args.RequestingAssembly));
            }

            return null;
        }

        private void ActivatedRequestHandler(object sender, EventArgs e)
        {
            _logger.Trace("Main window activation requested");
            // The elevate-to-exclude mode subscribes to this event without creating a window.
            if (_mainWindow != null)
            {
                _mainWindow.BringToForeground();
            }
        }

        private SingleInstanceGuard _guard;
        private Window _mainWindow;
        private static Logger _logger = LogManager.GetCurrentClassLogger();
    }
}

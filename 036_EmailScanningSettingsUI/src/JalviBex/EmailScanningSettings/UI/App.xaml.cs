using System;
using System.Windows;
using JalviBex.Tools;
using NLog;

namespace JalviBex.EmailScanningSettings.UI
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public sealed partial class App : IDisposable
    {
        private static Logger _logger = LogManager.GetCurrentClassLogger();

        private View.MainWindow _mainWindow;
        private SingleInstanceGuard _guard = new SingleInstanceGuard("29C203969FC141CBACA338E83E1DD652");

        static App()
        {
            // Registered in the static constructor so that the fatal log also covers failures
            // raised before any App instance exists.
            AppDomain.CurrentDomain.UnhandledException += UnhandledException;
        }

        public App()
        {
            InitializeComponent();
        }

        private static void UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            _logger.Fatal(e.ExceptionObject as Exception, "Unhandled exception dispatched to domain handler");
        }

        private void ApplicationStartup(object sender, StartupEventArgs e)
        {
            // A later copy only asks the running copy to come forward, then exits before creating
            // any window.
            if (!_guard.IsFirstInstance)
            {
                _logger.Debug("There is already another instance of the App. Send activation request to it and exit.");
                _guard.SendActivateRequest();
                Shutdown();
                return;
            }

            _logger.Debug("First instance is created");
            // Only the first instance subscribes, since later copies shut down without creating a
            // window to bring forward.
            _guard.Activated += ActivatedRequestHandler;
            _mainWindow = new View.MainWindow();
            _mainWindow.Show();
        }

        public void Dispose()
        {
            if (_mainWindow != null)
            {
                _mainWindow.Dispose();
                _mainWindow = null;
            }
            if (_guard != null)
            {
                // Detach before disposing the guard so that a late activation request cannot reach
                // this instance during teardown.
                _guard.Activated -= ActivatedRequestHandler;
                _guard.Dispose();
                _guard = null;
            }
        }

        private void ActivatedRequestHandler(object sender, EventArgs e)
        {
            _logger.Trace("Main window activation requested");
            // The null check covers a request that arrives before the window is created or after
            // Dispose has cleared it.
            _mainWindow?.Activate();
        }
    }
}

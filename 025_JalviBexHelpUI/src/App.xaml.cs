/*
 * Runs a single-instance help viewer. On startup a guard built from a fixed key decides whether
 * this process came first. A later process forwards its /Url= value to the running one as a
 * copy-data window message tagged with LanbeVanUserDataId, asks it to activate, and shuts down.
 * The first process listens for activation requests, shows MainWindow and navigates to the URL if
 * one was given. Initialize must run before Run, because ApplicationStartup reads _programOptions.
 */
using System;
using System.Windows;
using JalviBex.Logging;
using JalviBex.Tools;
using NLog;

namespace JalviBex.HelpUI
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application, IDisposable
    {
        private static readonly Logger _logger = LogManager.GetCurrentClassLogger();

        private SingleInstanceGuard _guard;
        private ProgramOptions _programOptions;
        private MainWindow _mainWindow;

        /// <summary>
        /// The same tag is used when sending here and when MainWindow registers its receiving hook.
        /// </summary>
        internal const uint LanbeVanUserDataId = 1718828863u;

        public App()
        {
            InitializeComponent();
            _logger.Info("Started help UI");
        }

        /// <summary>
        /// Call this before Run. ApplicationStartup dereferences _programOptions, which stays null
        /// until this runs.
        /// </summary>
        public void Initialize(string[] args)
        {
            _programOptions = new ProgramOptions(args);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// The disposing flag is ignored. The guard is released before the window, and each field
        /// is nulled so a repeated call does nothing.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (_guard != null)
            {
                _guard.Dispose();
                _guard = null;
            }

            if (_mainWindow != null)
            {
                _mainWindow.Dispose();
                _mainWindow = null;
            }
        }

        private void ApplicationStartup(object sender, StartupEventArgs e)
        {
            _guard = new SingleInstanceGuard("3A95FE795911414BB2EFD209781E0311");

            if (!_guard.IsFirstInstance)
            {
                // Only a non-empty URL is forwarded; activation is requested either way.
                if (!string.IsNullOrEmpty(_programOptions.Url))
                {
                    WindowMessages.SendCopyData(LanbeVanUserDataId, _programOptions.Url);
                }
                _guard.SendActivateRequest();
                _logger.Debug("An instance of this application is already running");
                Shutdown();
                return;
            }

            // Subscribed before the window exists, so a request arriving before _mainWindow is set
            // finds it null.
            _guard.Activated += ActivatedRequestHandler;
            _logger.Debug("First instance created");

            _mainWindow = new MainWindow();
            _mainWindow.Show();

            var url = _programOptions.Url;
            // With no URL the window stays open and empty, and the initial activation is skipped.
            if (string.IsNullOrEmpty(url))
            {
                _logger.Error("No URL specified");
                return;
            }

            _mainWindow.Display(url);
            _mainWindow.OnActivated();
        }

        private void ActivatedRequestHandler(object sender, EventArgs e)
        {
            _logger.Debug("Main window activation requested");

            if (_mainWindow != null)
            {
                _mainWindow.OnActivated();
            }
        }
    }
}

/*
 * Runs the application as a single instance. Main enables crash dumps and a logging scope, then
 * runs App, and the using blocks release them in reverse order once Run returns. The static
 * constructor hooks domain-wide handlers for unhandled exceptions and failed assembly loads before
 * any instance exists. At startup a later instance asks the running one to activate and then shuts
 * down, while the first instance listens for such requests and shows MainWindow. Dispose releases
 * the window first, then the guard.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Windows;

using NLog;

using JalviBex.Logging;
using JalviBex.Tools;

namespace JalviBex.UI.Main.Corporate
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>

    public sealed partial class App : IDisposable
    {
        static Logger _logger = LogManager.GetCurrentClassLogger();

        private MainWindow _mainWindow;
        /// <summary>
        /// The guard identifier depends on whether the current user is an administrator, so
        /// administrator and non-administrator runs use different identifiers.
        /// </summary>
        private SingleInstanceGuard _guard = new SingleInstanceGuard(
            GroupMembership.IsAdministrator() ?
                "62D732C7-50E7-41CF-B298-98920975CD27" :
                "6284D949-CC36-42B3-A35C-8AF9620C465E");

        static App()
        {
            AppDomain.CurrentDomain.UnhandledException += new UnhandledExceptionEventHandler(UnhandledException);
            AppDomain.CurrentDomain.AssemblyResolve += new ResolveEventHandler(CurrentDomain_AssemblyResolve);
        }

        private static Assembly CurrentDomain_AssemblyResolve(object sender, ResolveEventArgs args)
        {
            // Only the simple name before the first comma is checked: lookups for names ending in
            // .resources are logged at Info, and any other failed load is logged as Error.
            var parts = string.IsNullOrEmpty(args.Name) ? Array.Empty<string>() : args.Name.Split(',');
            if (parts.Length > 0 && Path.GetExtension(parts[0]) == ".resources")
            {
                _logger.Info($"Failed to load {args.Name}, requesting assembly {args.RequestingAssembly}");
            }
            else
            {
                _logger.Error($"Failed to load {args.Name}, requesting assembly {args.RequestingAssembly}");
            }

            // Returning null leaves the load failed; this handler only records it.
            return null;
        }

        private static void UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            _logger.Fatal(e.ExceptionObject as Exception, "Unhandled exception dispatched to domain handler");
        }

        public App()
        {
            InitializeComponent();
        }

        void ApplicationStartup(object sender, StartupEventArgs e)
        {
            if (!_guard.IsFirstInstance)
            {
                _logger.Debug("An instance of this application is already running");

                // Signal the running instance, then exit before any window is created.
                _guard.SendActivateRequest();
                Shutdown();
                return;
            }
            _logger.Debug("First instance created");
            _guard.Activated += ActivatedRequestHandler;
            _mainWindow = new MainWindow();
            _mainWindow.Show();
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        private void Dispose(bool disposing)
        {
            if (!disposing) { return; }

            if (_mainWindow != null)
            {
                _mainWindow.Dispose();
                _mainWindow = null;
            }
            if (_guard != null)
            {
                _guard.Dispose();
                _guard = null;
            }
        }

        void ActivatedRequestHandler(object sender, EventArgs e)
        {
            _logger.Trace("Window activation requested");

            // A request can arrive before the window exists or after Dispose has cleared the
            // field.
            _mainWindow?.Activate();
        }
    }

    class EntryPoint
    {
        [STAThread]
        public static void Main(string[] args)
        {
            using (CrashDump.EnableCrashDumps())
            using (new LoggingScope(Path.Combine("ui", Assembly.GetEntryAssembly().GetName().Name)))
            using (var app = new App())
            {
                app.Run();
            }
        }
    }
}

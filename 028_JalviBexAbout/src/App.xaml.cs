/*
 * Runs the About window as a single instance, using a SingleInstanceGuard named "AboutGui". A
 * later instance sends an activation request to the running one and shuts itself down. The first
 * instance subscribes to activation requests, which bring its main window to the front, and
 * records an "about_view" user interaction. OnExit unsubscribes from and disposes the guard.
 * Unhandled exceptions in the app domain are logged as fatal.
 */
using System;
using System.Windows;
using JalviBex.Tools;

namespace JalviBex.About
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        private static NLog.Logger _logger = NLog.LogManager.GetCurrentClassLogger();

        private SingleInstanceGuard _singleInstanceGuard = null;

        protected override void OnStartup(StartupEventArgs e)
        {
            // Handle any unhandled exception
            AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;

            _singleInstanceGuard = new SingleInstanceGuard("AboutGui");

            if (!_singleInstanceGuard.IsFirstInstance)
            {
                _logger.Debug("There is already another instance running. Send activation request.");

                _singleInstanceGuard.SendActivateRequest();
                // Shutdown is only requested here; base.OnStartup below still runs on this path.
                this.Shutdown();
            }
            else
            {
                _singleInstanceGuard.Activated += OnAppActivated;

                // Send UIE for "About page" view
                using (var api = new Api.DatapipelineApi())
                {
                    api.UserInteractionView("about_view", null, null, 0);
                }
            }

            base.OnStartup(e);
        }

        private void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            // If ExceptionObject is not an Exception, the as-cast passes null to the logger.
            _logger.Fatal(e.ExceptionObject as Exception, "Unhandled exception dispatched to domain handler");
        }


        protected override void OnExit(ExitEventArgs e)
        {
            if (_singleInstanceGuard != null)
            {
                _singleInstanceGuard.Activated -= OnAppActivated;
                _singleInstanceGuard.Dispose();
                // Clearing the field means a repeated OnExit skips the unsubscribe and dispose.
                _singleInstanceGuard = null;
            }

            base.OnExit(e);
        }

        private void OnAppActivated(object sender, EventArgs e)
        {
            _logger.Debug("Activation requested");
            // MainWindow can be null before any window exists, hence the null-conditional call.
            this.MainWindow?.Activate();
        }
    }
}

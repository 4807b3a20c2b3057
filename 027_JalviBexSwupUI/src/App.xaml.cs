/*
 * WPF application class that keeps the app to one running instance and logs unhandled exceptions.
 * On startup a later instance asks the first one to come to the front and then shuts itself down.
 * The first instance brings its main window forward whenever such a request arrives, and it
 * releases the guard on exit.
 */
using JalviBex.Tools;
using NLog;
using System;
using System.Windows;

namespace JalviBex.SwupUI
{
    public partial class App : Application
    {
        private SingleInstanceGuard _singleInstanceGuard;

        private static Logger _logger = LogManager.GetCurrentClassLogger();

        protected override void OnStartup(StartupEventArgs e)
        {
            // Subscribed before anything else so that failures during the guard setup are logged
            // as well.
            AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;

            _singleInstanceGuard = new SingleInstanceGuard("SwupGui");
            if (!_singleInstanceGuard.IsFirstInstance)
            {
                _logger.Debug("There is already another instance running. Send activation request.");
                _singleInstanceGuard.SendActivateRequest();
                // A second instance exits once the activation request has been sent.
                this.Shutdown();
            }
            else
            {
                // Only the first instance listens, and OnExit removes this handler before
                // disposing the guard.
                _singleInstanceGuard.Activated += OnAppActivated;
            }

            base.OnStartup(e);
        }

        /// <summary>
        /// The cast gives null when the thrown object is not an Exception, so only the message is
        /// logged in that case.
        /// </summary>
        private void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e) => _logger.Fatal(e.ExceptionObject as Exception, "Unhandled exception dispatched to domain handler");

        protected override void OnExit(ExitEventArgs e)
        {
            if (_singleInstanceGuard != null)
            {
                _singleInstanceGuard.Activated -= OnAppActivated;
                _singleInstanceGuard.Dispose();
                _singleInstanceGuard = null;
            }

            base.OnExit(e);
        }

        private void OnAppActivated(object sender, EventArgs e)
        {
            _logger.Debug("Activation requested");

            // MainWindow can still be null if a request arrives before the window exists.
            this.MainWindow?.Activate();
        }
    }
}

/*
 * Starts and stops the WPF application and lets only one instance run. OnStartup opens a logging
 * scope and a SingleInstanceGuard. A later instance signals the first instance to come to the
 * front and then shuts down. The first instance subscribes to activation requests, publishes a
 * shared CustomizationReader and loads the main window. OnExit releases the guard, the logging
 * scope and the customization reader in turn.
 */
using System;
using EmailScanningSettingsUI.Customization;
using JalviBex.Logging;
using NLog;

namespace EmailScanningSettingsUI
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App
    {
        private SingleInstanceGuard _singleInstanceGuard;
        private IDisposable _loggingScope;
        private Logger _logger = LogManager.GetCurrentClassLogger();
        private CustomizationReader _customizationReader;

        protected override void OnStartup(System.Windows.StartupEventArgs e)
        {
            _loggingScope = new LoggingScope(@"ui\EmailScanningSettingsUI");
            AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;

            _singleInstanceGuard = new SingleInstanceGuard();

            if (!_singleInstanceGuard.IsFirstInstance)
            {
                _logger.Debug("There is already another instance of the App. Send activation request to it and exit.");
                _singleInstanceGuard.SendActivateRequest();
                // Execution still continues to base.OnStartup below, but StartupUri stays unset in
                // this branch, so no main window is loaded.
                Shutdown();
            }
            else
            {
                _logger.Debug("First instance is created"); 
                _singleInstanceGuard.Activated += OnAppActivated;
                _customizationReader = new CustomizationReader();
                // The reader is published through the static Instance, and OnExit clears that
                // reference before disposing the reader.
                CustomizationReader.Instance = _customizationReader;
                StartupUri = new System.Uri("View/MainWindow.xaml", UriKind.Relative);
            }
            
            base.OnStartup(e);
        }

        protected override void OnExit(System.Windows.ExitEventArgs e)
        {
            _logger.Trace("Application finished");
            base.OnExit(e);

            if (_singleInstanceGuard != null)
            {
                _singleInstanceGuard.Activated -= OnAppActivated;
                _singleInstanceGuard.Dispose();
                _singleInstanceGuard = null;
            }

            _loggingScope.Dispose();

            CustomizationReader.Instance = null;
            _customizationReader?.Dispose();
        }

        private void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            // ExceptionObject is typed as object, so the as-cast passes null to the logger when a
            // non-Exception object was thrown.
            _logger.Fatal(e.ExceptionObject as Exception, "Unhandled exception dispatched to domain handler");
            _loggingScope.Dispose();
        }

        private void OnAppActivated(Object sender, EventArgs e)
        {
            _logger.Trace("Main window activation requested");
            // The guard marshals this call onto the UI thread. MainWindow can still be null if a
            // request arrives before the window exists.
            this.MainWindow?.Activate();
        }
    }
}

/*
 * Hosts the WPF application object. On startup it creates and shows the main window, and it
 * exposes a handler that brings that window to the front. Any exception that reaches the app
 * domain's unhandled-exception event is logged as fatal.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Windows;

using NLog;

namespace JalviBex.TellaVex
{
    public partial class App : Application
    {
        static private Logger _logger = LogManager.GetCurrentClassLogger();

        internal App()
        {
            // Registered in the constructor, so the handler is active before any window or message
            // loop exists.
            AppDomain.CurrentDomain.UnhandledException += CurrentDomainUnhandledException;
        }

        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods.", MessageId = "0", Justification = "This is always called from internal context")]
        internal void ActivateMainWindow(object sender, EventArgs e)
        {
            _logger.Trace("Main window activation requested");
            // The null-conditional call makes a request that arrives before AppStartup has set
            // MainWindow a logged no-op.
            this.MainWindow?.Activate();
        }

        private void AppStartup(object s, StartupEventArgs e)
        {
            MainWindow = new MainWindow();
            MainWindow.Show();
        }

        private void CurrentDomainUnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            _logger.Fatal(e.ExceptionObject as Exception, "Unhandled exception dispatched to domain handler");
        }
    } // class App
} // namespace JalviBex.TellaVex

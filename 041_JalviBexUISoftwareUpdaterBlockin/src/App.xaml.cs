/*
 * Owns the WPF application lifetime. It logs unhandled exceptions as fatal, creates and shows the
 * main window at startup, and brings that window to the front when another launch signals. On exit
 * it turns the window's ExitCode into the process exit code.
 */
using System.Windows;

namespace JalviBex.UI.SoftwareUpdater.BlockingProcesses {
  using System;

  /// <summary>
  /// Interaction logic for App.xaml
  /// </summary>
  public partial class App : Application {
    private static NLog.Logger _logger = NLog.LogManager.GetCurrentClassLogger();
    MainWindow _mainWindow;

    internal App() {
      AppDomain.CurrentDomain.UnhandledException += this.CurrentDomainUnhandledException;
    }

    internal void ActivateMainWindow(object sender, EventArgs e) {
      _logger.Trace("Main window activation requested");
      this.MainWindow?.Activate();
    }

    private void AppStartup(object s, StartupEventArgs e) {
      this._mainWindow = new MainWindow();
      this.MainWindow = this._mainWindow;
      this._mainWindow.Show();
    }

    protected override void OnExit(ExitEventArgs e) {
      if(e != null) {
        // This value is what app.Run() returns to Main, so it becomes the process exit code.
        e.ApplicationExitCode = (int)this._mainWindow.ExitCode;
      }

      base.OnExit(e);
    }

    private void CurrentDomainUnhandledException(object sender, UnhandledExceptionEventArgs e) {
      _logger.Fatal(e.ExceptionObject as Exception, "Unhandled exception dispatched to domain handler");
    }
  }
}

/*
 * Creates the view model with a callback that records an ExitCode and closes the window, and uses
 * that view model as DataContext. On close it disposes the view model. It logs when the window was
 * closed by neither button nor countdown, since ExitCode then keeps its Cancel default. App reads
 * ExitCode afterwards as the exit code.
 */
using System.Windows;
using System.Windows.Media.Animation;
using System;
using JalviBex.Wpf.Controls;

namespace JalviBex.UI.SoftwareUpdater.BlockingProcesses {
  public partial class MainWindow : CustomWindow {
    static NLog.Logger _logger = NLog.LogManager.GetCurrentClassLogger();

    public ExitCode ExitCode { get; private set; } = ExitCode.Cancel;
    LocalizationHelper _localizationHelper;
    MainViewModel _mainViewModel;

    public MainWindow() {      
      _localizationHelper = new LocalizationHelper(this);
      this._mainViewModel = new MainViewModel(_localizationHelper, (ExitCode exitCode) => {
        this.ExitCode = exitCode;
        this.Close();
      });

      DataContext = _mainViewModel;

      this.InitializeComponent();
    }

    protected override void OnClosed(EventArgs e) {
      var disposable = DataContext as IDisposable;
      if(disposable != null) {
        disposable.Dispose();
        DataContext = null;
      }
      if(ExitCode == ExitCode.Cancel) {
        _logger.Info("User has closed the window without continuing the installation");
      }
      base.OnClosed(e);
    }

    private void Window_Deactivated(object sender, System.EventArgs e) {
      var window = sender as Window;
      // Each time the window loses activation it is made topmost, which keeps it above other
      // windows.
      if(window != null) {
        window.Topmost = true;
      }
    }

    private void ContinueButtonClick(object sender, RoutedEventArgs e) {
            // This call blocks the UI thread until the agent replies or the IPC timeout passes.
            var resp = _mainViewModel.ProceedWithInstallations();
            _logger.Info("User has clicked 'Try again', IPC response: "+resp);
      this.ExitCode = ExitCode.Continue;
      this.Close();
    }

    private void CancelButtonClick(object sender, RoutedEventArgs e) {
      _logger.Info("User has clicked 'Cancel'");
      this.ExitCode = ExitCode.CancelButton;
      this.Close();
    }
  }
}

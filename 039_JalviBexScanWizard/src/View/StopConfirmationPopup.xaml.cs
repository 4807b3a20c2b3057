using System.Windows;
using JalviBex.ScanWizard.ViewModel;
using NLog;

namespace JalviBex.ScanWizard.View
{
    /// <summary>
    /// Asks whether the running scan is to be stopped. Stopping aborts the scan and marks it as
    /// stopped by the user, which the scanning page, the main window and the end page follow.
    /// </summary>
    public partial class StopConfirmationPopup : Window
    {
        private readonly ScanningPageViewModel _model;

        public StopConfirmationPopup(ScanningPageViewModel model)
        {
            _model = model;
            Owner = Application.Current.MainWindow;
            InitializeComponent();
        }

        private void OnStop(object sender, RoutedEventArgs e)
        {
            _logger.Info("Scan stop confirmed");
            _model.OnScanStopRequested();
            var app = (App)Application.Current;
            if (!app.ScanAPI.AbortScan())
            {
                _logger.Warn("Failed to abort scan");
            }
            app.ScanTaskData.ScanningStoppedByUser = true;
            DialogResult = true;
        }

        private void OnCancel(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }

        private static readonly Logger _logger = LogManager.GetCurrentClassLogger();
    }
}

/*
 * Final wizard page. On creation it uploads the scan report, fills the view model with the run's
 * results and report path, and hooks the main window's Closing event. Closing the window by any
 * means while RebootNeeded is set launches the restart prompt program named in the registry. The
 * page's close handler instead removes that hook, requests a reboot when needed, and shuts the
 * application down.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using JalviBex.ScanWizard.ViewModel;
using NLog;
using JalviBex.OneClient;
using JalviBex.Tools;
using Microsoft.Win32;

namespace JalviBex.ScanWizard.View
{
    /// <summary>
    /// Interaction logic for EndPage.xaml
    /// </summary>
    public partial class EndPage : Page
    {
        readonly EndPageViewModel Model;

        static readonly Logger _logger = LogManager.GetCurrentClassLogger();

        private static ScanningTaskData ScanTaskData => (Application.Current as App).ScanTaskData;

        public EndPage(IScanEvent scanEvent)
        {
            _logger.Debug($"current counters: {ScanTaskData.CleaningCleaned}, {ScanTaskData.CleaningFailed}");

            Model = new EndPageViewModel(scanEvent);
            // Creating the processor reads the report, so the upload and SetupContent both use the
            // same report.
            var  processor = new ScanReportProcessor();
            processor.SendJsonReportToDis();
            Model.SetupContent(ScanTaskData, processor.PathToReport);
            InitializeComponent();
            this.DataContext = Model;
            // Asks WPF to re-evaluate command CanExecute states, so buttons bound to the new view
            // model update at once.
            System.Windows.Input.CommandManager.InvalidateRequerySuggested();
            Application.Current.MainWindow.Closing += MainWindow_Closing;
        }

        private void MainWindow_Closing(object sender, CancelEventArgs e)
        {
            if (ScanTaskData.RebootNeeded)
            {
                TriggerRestartPrompt();
            }
        }

        private void OnClose(object sender, EventArgs e)
        {
            // Unhooked first so that the Shutdown below, which closes the main window, does not
            // also launch the restart prompt.
            Application.Current.MainWindow.Closing -= MainWindow_Closing;
            if (ScanTaskData.RebootNeeded)
            {
                _logger.Info("Restart button - reboot computer");
                if (!ComputerReboot.Reboot(ComputerReboot.Reason.Planned))
                {
                    _logger.Warn("Reboot request failed");
                }

                // Shutdown runs even when the reboot request failed.
                Application.Current.Shutdown();
            }
            else
            {
                _logger.Info("Close button - exit ScanWizard");
                Application.Current.Shutdown();
            }
        }

        private static void TriggerRestartPrompt()
        {
            _logger.Info("Triggering restart prompting");

            // Both registry views are checked, so when the value exists in each, the restart
            // program is started twice.
            RegistryView[] registryViews = { RegistryView.Registry32, RegistryView.Registry64 };

            foreach (var registryView in registryViews)
            {
                using (RegistryKey localKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, registryView))
                {
                    RegistryKey subKey = localKey.OpenSubKey(Resolvers.RootRegistry + "\\OneClient");
                    if (subKey != null)
                    {
                        var restartCommand = subKey.GetValue("RestartCommand") as string;
                        if (!string.IsNullOrEmpty(restartCommand) && File.Exists(restartCommand))
                        {
                            try
                            {
                                // A start failure is logged, and the loop goes on to the next
                                // view.
                                Process.Start(restartCommand, "--type virus");
                            }
                            catch (Exception ex)
                            {
                                _logger.Error(ex, "Failed to start " + restartCommand);
                            }
                        }
                    }
                }
            }
        }

        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            LiveRegion.NotifyChange(Heading);
            LiveRegion.NotifyChange(SubHeading);
            LiveRegion.NotifyChange(Description);
        }
    }
}

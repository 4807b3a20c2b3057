using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using NLog;

namespace JalviBex.ScanWizard.View
{
    /// <summary>
    /// Lists the infections found by the scan, lets the user pick an action per infection and
    /// hands them on to cleaning, exclusion or the end page. Opened by URI without a scan event in
    /// the ExcludeApps mode, where it writes the exclusions given on the command line and exits
    /// with 0 on success, 1 otherwise.
    /// </summary>
    public partial class InfectionPage : Page
    {
        private static ScanningTaskData ScanTaskData => ((App)Application.Current).ScanTaskData;

        private readonly IScanEvent _scanEvent;
        private ExclusionHandler _exclusionHandler;

        public InfectionPage(IScanEvent scanEvent)
        {
            _scanEvent = scanEvent;
            InitializeComponent();
            InfectionList.ItemsSource = ScanTaskData.Infections;
        }

        public InfectionPage()
        {
            InitializeComponent();
            Loaded += ExcludeAppsLoaded;
        }

        private void OnShowDetails(object sender, RoutedEventArgs e)
        {
            var infection = (sender as FrameworkElement)?.Tag as Infection;
            if (infection == null)
            {
                return;
            }

            if (new InfectionDetails(Window.GetWindow(this), infection).ShowDialog() == true)
            {
                // Infection does not notify changes, so the list shows the chosen action only
                // after a refresh.
                InfectionList.Items.Refresh();
            }
        }

        private void OnHandle(object sender, RoutedEventArgs e)
        {
            ScanTaskData.PrepareExclusions();
            if (ScanTaskData.IsCleaningNeeded())
            {
                _logger.Info("Navigate to CleaningPage");
                NavigationService.Navigate(new CleaningPage(_scanEvent));
            }
            else if (ScanTaskData.Exclusions != null)
            {
                _exclusionHandler = new ExclusionHandler();
                _exclusionHandler.Done += ExclusionHandler_Done;
                _exclusionHandler.Execute();
            }
            else
            {
                NavigateToEndPage();
            }
        }

        private void OnSkip(object sender, RoutedEventArgs e)
        {
            ScanTaskData.MarkAllSkipped();
            ScanTaskData.HandlingWasSkipped = true;
            NavigateToEndPage();
        }

        private void ExclusionHandler_Done(object sender, ExcludeEventArgs e)
        {
            _exclusionHandler.Done -= ExclusionHandler_Done;
            NavigateToEndPage();
        }

        private void NavigateToEndPage()
        {
            _logger.Info("Navigate to EndPage");
            NavigationService.Navigate(new EndPage(_scanEvent));
        }

        /// <summary>
        /// Each target is "file|name|type", as the excluder of the scanning copy writes it.
        /// </summary>
        private void ExcludeAppsLoaded(object sender, RoutedEventArgs e)
        {
            Loaded -= ExcludeAppsLoaded;

            var infections = new List<Infection>();
            foreach (var target in ((App)Application.Current).Options.Targets)
            {
                var parts = target.Split('|');
                if (parts.Length != 3)
                {
                    _logger.Warn("Skipping malformed exclusion argument: " + target);
                    continue;
                }
                infections.Add(new Infection
                {
                    InfectionFileName = parts[0],
                    InfectionName = parts[1],
                    InfectionType = parts[2],
                    DefaultAction = "exclude"
                });
            }

            ScanTaskData.Infections = infections;
            ScanTaskData.PrepareExclusions();

            bool ok;
            using (var excluder = new Excluder())
            {
                ok = excluder.HandleInfections();
            }
            _logger.Info($"Exclusions written: {ok}");
            Application.Current.Shutdown(ok ? 0 : 1);
        }

        private static readonly Logger _logger = LogManager.GetCurrentClassLogger();
    }
}

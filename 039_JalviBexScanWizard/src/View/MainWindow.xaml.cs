/*
 * Hosts the scan wizard's pages in a frame and mirrors scan and cleaning progress on the window's
 * taskbar progress indicator. The constructor picks the title and the first page from the
 * application's UI mode, and shows any fatal error recorded on the application. It also subscribes
 * to the shared scan task data so that its events update the taskbar. Message boxes and help
 * lookups read their text and handlers from application resources.
 */
using System;
using System.Linq;

namespace JalviBex.ScanWizard.View
{
    using NLog;
    using System.Windows;
    using System.Windows.Input;

    /// <summary>
    /// MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Shared by all instances and used only to record which message box id is shown.
        /// </summary>
        private static readonly Logger _logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Dependency property of the Scan Wizard title
        /// </summary>
        public static readonly DependencyProperty ScanWizardTitleProperty =
            DependencyProperty.Register("ScanWizardTitle", typeof(string), typeof(MainWindow), new UIPropertyMetadata(null));

        /// <summary>
        /// Scan Wizard title
        /// </summary>
        public string ScanWizardTitle
        {
            get { return (string)GetValue(ScanWizardTitleProperty); }
            set { SetValue(ScanWizardTitleProperty, value); }
        }

        /// <summary>
        /// Constructor of Main window of Scan wizard
        /// </summary>
        public MainWindow()
        {
            InitializeComponent();
            // Navigation chrome is hidden, and the Navigated handler clears the back history, so
            // the user moves between pages only through the pages themselves.
            PageHoster.NavigationUIVisibility = System.Windows.Navigation.NavigationUIVisibility.Hidden;
            PageHoster.Navigated += PageHoster_Navigated;
            // Must run before any ShowMessageBox call, because the message box caption is
            // ScanWizardTitle.
            LoadScanWizardTitle();

            // A non-empty FatalErrorMessageId is a resource key; its text is shown with an OK
            // button before shutdown is requested.
            if (!string.IsNullOrEmpty(((App)Application.Current).FatalErrorMessageId))
            {
                ShowMessageBox(((App)Application.Current).FatalErrorMessageId, MessageBoxButton.OK, MessageBoxImage.Hand);
                Application.Current.Shutdown();
            }

            var scanTaskData = ((App) Application.Current).ScanTaskData;
            // These handlers are attached before the first page is loaded, so progress raised once
            // that page starts is already reflected on the taskbar.
            scanTaskData.ProgressChanged += OnScanProgress;
            scanTaskData.ScanningStopped += OnScanStopped;
            scanTaskData.CleaningChanged += OnCleanProgress;
            LoadStartingPage();
        }

        private void PageHoster_Navigated(object sender, System.Windows.Navigation.NavigationEventArgs e)
        {
            // Drops the previous journal entry after every navigation, so the frame never keeps a
            // back stack.
            PageHoster.NavigationService.RemoveBackEntry();
        }

        private void OnScanProgress(object sender, ScanningProgessEventArgs e)
        {
            // Converts a 0–100 percentage to the taskbar's fractional scale, for example 45
            // becomes 0.45.
            tbProgress.ProgressValue = e.Percentage * 0.01;
        }

        private void OnCleanProgress(object sender, CleaningProgessEventArgs e)
        {
            tbProgress.ProgressValue = e.Percentage * 0.01;
        }

        private void OnScanStopped(object sender, ScanningStoppedEventArgs e)
        {
            // Only a stopped scan changes the taskbar; otherwise the last progress value stays as
            // it is.
            if (e.Stopped)
            {
                tbProgress.ProgressValue = 100;
                tbProgress.ProgressState = System.Windows.Shell.TaskbarItemProgressState.Error;
            }
        }

        /// <summary>
        /// Show message dialog.
        /// </summary>
        /// <param name="id">Key of dialog text in resource file.</param>
        /// <param name="buttons">Dialog button(s) to show.</param>
        /// <param name="icon">Dialog icon to show.</param>
        /// <returns>User response, <see cref="MessageBoxResult"/>.</returns>
        public MessageBoxResult ShowMessageBox(string id, MessageBoxButton buttons, MessageBoxImage icon)
        {
            _logger.Info("Showing message box '{0}'", id);
            // The id must name an existing resource, because the found object's ToString result
            // becomes the message text.
            return MessageBox.Show(this, TryFindResource(id).ToString(), ScanWizardTitle, buttons, icon);
        }

        /// <summary>
        /// Load the window title matching the current mode
        /// </summary>
        private void LoadScanWizardTitle()
        {
            // Every mode other than DART uses the general scan wizard title.
            string titleKey = ((App)Application.Current).Options.UIMode != ProgramOptions.ScanMode.DART
                ? "ScanWizard.Window.ScanWizard.Title"
                : "ScanWizard.Window.DART.Title";
            // The title is null if the key is missing or the resource is not a string.
            ScanWizardTitle = Application.Current.TryFindResource(titleKey) as string;
        }

        /// <summary>
        /// Start showing proper first page
        /// </summary>
        private void LoadStartingPage()
        {
            string source;
            switch (((App)Application.Current).Options.UIMode)
            {
                case ProgramOptions.ScanMode.ScanWizard:
                    source = "ScanningPage.xaml";
                    break;
                case ProgramOptions.ScanMode.DART:
                    source = "StartPage.xaml";
                    break;
                case ProgramOptions.ScanMode.ExcludeApps:
                    source = "InfectionPage.xaml";
                    break;
                // Unrecognised modes fall back to the same page as ScanWizard mode.
                default:
                    source = "ScanningPage.xaml";
                    break;
            }
            PageHoster.Source = new Uri(source, UriKind.RelativeOrAbsolute);
        }

        /// <summary>
        /// Executed handler for a routed command; it closes this window.
        /// </summary>
        private void CloseExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            this.Close();
        }

        private void HelpExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            ShowHelp();
        }

        /// <summary>
        /// Shows help.
        /// </summary>
        public void ShowHelp()
        {
            var res = Application.Current.Resources.MergedDictionaries;
            // Matches only dictionaries whose exact runtime type is JalviBex.Latebound.Resources,
            // so derived types are not found.
            var q = from r in res where r.GetType() == typeof(JalviBex.Latebound.Resources) select r;
            var rr = q.FirstOrDefault() as JalviBex.Latebound.Resources;
            var lateboundManager = rr?.Manager;
            // If no matching dictionary exists or its Manager is null, the method does nothing.
            lateboundManager?.ShowHelp("IDHELP_DIA_SCW_SCAN");
        }
    }
}

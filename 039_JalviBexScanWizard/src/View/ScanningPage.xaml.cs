/*
 * Shows a running scan as growing ring sectors, a per-phase item counter, the current file name
 * and a count of harmful items, then moves to the result page when the scan ends. Progress
 * messages from the app's scan API arrive as JSON and are marshalled to the UI thread, where they
 * drive a phase state machine: Initial, then memory, system and file scan, then Done or Stopped.
 * Each phase owns one storyboard whose speed ratio is retuned so the displayed percentage follows
 * the reported one. When the scan is done, a worker thread waits on a semaphore until the active
 * storyboard completes, and then finalizes and navigates.
 */
using JalviBex.Latebound;
using JalviBex.Api;
using JalviBex.ScanWizard.ScanApiHandlers;
using JalviBex.ScanWizard.ViewModel;
using JalviBex.Styles;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Threading;

namespace JalviBex.ScanWizard.View
{
    /// <summary>
    /// Interaction logic for ScanningPage.xaml
    /// </summary>
    public partial class ScanningPage : Page, INotifyPropertyChanged, IDisposable
    {
        private static readonly NLog.Logger _logger = NLog.LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Starts at zero with a maximum of one. StoryboardCompleted releases it and
        /// WaitStoryboardDone blocks on it, so finalization waits for the active phase's sector
        /// animation to finish.
        /// </summary>
        private SemaphoreSlim _storyboardDoneSemaphore = new SemaphoreSlim(0, 1);
        /// <summary>
        /// The same event object is handed to the view model and to every page navigated to from
        /// here.
        /// </summary>
        private readonly IScanEvent _scanEvent = new ScanEvent();

        private ScanningPhase _scanningPhase;
        private StopConfirmationPopup _popup;

        /// <summary>
        /// Converts degrees to a fraction of a full turn; multiplied by 100 it turns an angle into
        /// a percentage.
        /// </summary>
        private const double _angleReciprocal = 1.0 / 360.0;

        /// <summary>
        /// Latest deserialized progress message. It stays null until the first message with a real
        /// file name; CounterSB_Completed and AngleChanged check for that.
        /// </summary>
        private ScanProgress _scanProgress;
        private CleaningHandler _cleaningHandler = new CleaningHandler();

        private double _currentRotation;

        /// <summary>
        /// Each phase uses a coloured sector plus a larger "white" sector filled with the window
        /// background, and one storyboard animates both angles.
        /// </summary>
        private Sector _memoryScanDonut = new Sector();
        private Sector _memoryScanDonutWhite = new Sector();
        private readonly Storyboard _memoryScanSB = new Storyboard();

        /// <summary>
        /// Timeline length in seconds (10800). At a speed ratio of 108 the whole sweep plays in 100
        /// seconds, which is about one percent of the circle per second for the memory sector.
        /// </summary>
        const double _animationLength = 108.0 * 100.0d;

        private Sector _systemScanDonut = new Sector();
        private Sector _systemScanDonutWhite = new Sector();

        private readonly Storyboard _systemScanSB = new Storyboard();

        private Sector _fileScanDonut = new Sector();
        private Sector _fileScanDonutWhite = new Sector();
        private readonly Storyboard _fileScanSB = new Storyboard();

        /// <summary>
        /// Share of the circle, in percent, still free for the next phase's sector; updated on each
        /// phase switch.
        /// </summary>
        private double _remainingPercentage = 100;
        private readonly Storyboard _counterSB = new Storyboard();
        /// <summary>
        /// Animates CounterProperty over one second and holds its end value. From and To are moved
        /// forward each time the counter storyboard completes.
        /// </summary>
        private readonly Int32Animation _counterAnimation = new Int32Animation(0, 0, TimeSpan.FromSeconds(1), FillBehavior.HoldEnd);

        private string _harmfulItemsDescriptionStr;
        private Brush _harmfulItemsDescColorBrush;

        /// <summary>
        /// Every new counter value is passed through CounterPropertyChanged into the per-phase item
        /// counts.
        /// </summary>
        public static readonly DependencyProperty CounterProperty = DependencyProperty.Register(
            "CounterProperty",
            typeof(int),
            typeof(ScanningPage),
            new UIPropertyMetadata(0, CounterPropertyChanged));

        public ScanningPageViewModel Model { get; set; }

        public ScanningPhase CurrentScanningPhase
        {
            get { return _scanningPhase; }
            set
            {
                _scanningPhase = value;
                OnPropertyChanged("CurrentScanningPhase");
            }
        }

        public static ScanApiScanType CurrentScanType
        {
            // Read from the application's scan configuration on each access; nothing is cached.
            get { return (Application.Current as App).ScanAPIConfig.ScanType; }
        }

        private static ScanningTaskData ScanTaskData
        {
            get { return (Application.Current as App).ScanTaskData; }
        }

        public string DisplayPercentage
        {
            // Stored in the shared scan task data rather than a field, so the value outlives this
            // page.
            get { return (Application.Current as App).ScanTaskData.DisplayPercentageStr; }
            set
            {
                (Application.Current as App).ScanTaskData.DisplayPercentageStr = value;
                OnPropertyChanged("DisplayPercentage");
            }
        }

        public string HarmfulItemsDescription
        {
            get { return _harmfulItemsDescriptionStr; }
            set
            {
                _harmfulItemsDescriptionStr = value;
                OnPropertyChanged("HarmfulItemsDescription");
            }
        }

        public Brush HarmfulItemsDescriptionColor
        {
            get { return _harmfulItemsDescColorBrush; }
            set
            {
                _harmfulItemsDescColorBrush = value;
                OnPropertyChanged("HarmfulItemsDescriptionColor");
            }
        }

        public string ScanningTitle
        {
            get { return Model.Title; }
            set
            {
                Model.Title = value;
                OnPropertyChanged("ScanningTitle");
            }
        }

        public string CurrentFileNameAndPID
        {
            get { return (Application.Current as App).ScanTaskData.CurrentFileNameAndPIDStr; }
            set
            {
                // Notifies only on a real change, since progress messages often repeat the same
                // file name.
                if (value != (Application.Current as App).ScanTaskData.CurrentFileNameAndPIDStr)
                {
                    (Application.Current as App).ScanTaskData.CurrentFileNameAndPIDStr = value;
                    OnPropertyChanged("CurrentFileNameAndPID");
                }
            }
        }

        private uint _countItemsMemory;
        public uint DisplayMemoryItemCount
        {
            get { return _countItemsMemory; }
            set
            {
                _countItemsMemory = value;
                OnPropertyChanged("DisplayMemoryItemCount");
            }
        }

        private uint _countItemsSystem;
        public uint DisplaySystemItemCount
        {
            get { return _countItemsSystem; }
            set
            {
                _countItemsSystem = value;
                OnPropertyChanged("DisplaySystemItemCount");
            }
        }

        private uint _countItemsFiles;
        public uint DisplayFileItemCount
        {
            get { return _countItemsFiles; }
            set
            {
                _countItemsFiles = value;
                OnPropertyChanged("DisplayFileItemCount");
            }
        }

        /// <summary>
        /// Picks a colour for the current theme mode. Dark mode uses black. High contrast lightens
        /// the window background by 15, and if lightening leaves it unchanged it darkens it by 25
        /// instead, so the result always differs from the background. Other modes use the theme
        /// gray brush.
        /// </summary>
        public Color ColorAnimationToColor
        {
            get
            {
                var themeGrayColorBrush = TryFindResource("Brush.Gray.10") as SolidColorBrush;
                Color colorFromTheme = themeGrayColorBrush.Color;

                if (ColorModeManager.Mode == ColorMode.Dark)
                {
                    // color for dark theme
                    colorFromTheme = Colors.Black;
                }
                else if (ColorModeManager.Mode == ColorMode.HighContrast)
                {
                    var windowBackgroundBrush = TryFindResource("Brush.Window.Background") as SolidColorBrush;
                    colorFromTheme = ColorExtensions.Lighten(windowBackgroundBrush.Color, 15u);
                    if (colorFromTheme == windowBackgroundBrush.Color)
                    {
                        colorFromTheme = colorFromTheme.Darken(25u);
                    }
                }
                return colorFromTheme;
            }
        }

        public ScanningPage()
        {
            // The view model receives the page and the shared scan event; the page itself is the
            // binding source for the XAML.
            InitializeComponent();
            Model = new ScanningPageViewModel(this, _scanEvent);
            Model.Initialize();
            DataContext = this;

            _scanningPhase = ScanningPhase.Initial;

            (Application.Current as App).ScanTaskData.CurrentFileNameAndPIDStr = "...";
            _harmfulItemsDescColorBrush = (Brush)Application.Current.TryFindResource("Brush.Success");
            _harmfulItemsDescriptionStr = Application.Current.TryFindResource("ScanWizard.NoHarmfulTitle") as string;

            _currentRotation = 0;

            (Application.Current as App).ScanAPI.OnProgress += OnScanProgressInternal;

            // The counter animation targets this page's own dependency property.
            Storyboard.SetTarget(_counterAnimation, this);
            Storyboard.SetTargetProperty(_counterAnimation, new PropertyPath(CounterProperty));

            _counterSB.Children.Add(_counterAnimation);
            _counterSB.Completed += CounterSB_Completed;

            // If the scan cannot start yet, the file-name line shows a waiting text instead.
            if (Model.CanScanStart())
            {
                Model.StartScan();
            }
            else
            {
                _logger.Info("Cannot start the scan yet");
                CurrentFileNameAndPID = Application.Current.TryFindResource("ScanWizard.WaitDescription") as string;
            }

            // The main window's Closing handler is attached on Loaded and removed on Unloaded, so
            // it is active only while the page is shown.
            this.Loaded += PageLoaded;
            this.Unloaded += ScanningPage_Unloaded;
        }

        private void ScanningPage_Unloaded(object sender, RoutedEventArgs e)
        {
            Application.Current.MainWindow.Closing -= MainWindowClosing;
        }

        /// <summary>
        /// Disposes the semaphore, the cleaning handler and the view model, and nulls the fields.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                _storyboardDoneSemaphore.Dispose();
                _storyboardDoneSemaphore = null;

                _cleaningHandler.Dispose();
                _cleaningHandler = null;

                Model.Dispose();
                Model = null;
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        private void PageLoaded(object sender, RoutedEventArgs e)
        {
            Application.Current.MainWindow.Closing += MainWindowClosing;
        }

        /// <summary>
        /// While a started scan is neither stopped nor done, closing the window opens the modal
        /// stop confirmation and cancels the close.
        /// </summary>
        private void MainWindowClosing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (Model.IsScanStarted() && _scanningPhase != ScanningPhase.Stopped && _scanningPhase != ScanningPhase.Done)
            {
                ShowConfirmationDialog();
                e.Cancel = true;
            }
        }

        /// <summary>
        /// The popup is kept in a field so NavigateToNextPage can close it if the scan ends while
        /// it is open.
        /// </summary>
        private void ShowConfirmationDialog()
        {
            _popup = new StopConfirmationPopup(Model);
            _popup.ShowDialog();
        }

        /// <summary>
        /// With no scan started there is nothing to stop, so the application shuts down straight
        /// away.
        /// </summary>
        private void OnShowStopConfirmation(object sender, EventArgs e)
        {
            if (Model.IsScanStarted())
            {
                ShowConfirmationDialog();
            }
            else
            {
                Application.Current.Shutdown();
            }
        }

        #region Progress and Animation

        /// <summary>
        /// Receives each animated counter value and passes it to UpdateFileCounts as a cumulative
        /// item count.
        /// </summary>
        private static void CounterPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var page = d as ScanningPage;
            if (page != null)
            {
                if (e.NewValue != e.OldValue)
                {
                    var value = (int)e.NewValue;
                    page.UpdateFileCounts((uint)value);
                }
            }
        }

        /// <summary>
        /// Sets the phase before ChangeThinSpinnerColor, which picks its colours from the current
        /// phase.
        /// </summary>
        private void InitFileScan()
        {
            _logger.Debug("Initialize file scan");
            CreateFileScanDonut();
            CurrentScanningPhase = ScanningPhase.FileScan;
            ChangeThinSpinnerColor();
            _fileScanSB.Begin(this, true);
        }

        private void InitMemoryScan()
        {
            _logger.Debug("Initialize memory scan");
            CreateMemoryScanDonut();
            CurrentScanningPhase = ScanningPhase.MemoryScan;
            // Only the memory storyboard's Completed handler is attached here; for the other
            // phases it is attached when their sector is created.
            _memoryScanSB.Completed += StoryboardCompleted;
            _memoryScanSB.Begin(this, true);
        }

        private void InitSystemScan()
        {
            _logger.Debug("Initialize system scan");
            CreateSystemScanDonut();
            CurrentScanningPhase = ScanningPhase.SystemScan;
            _systemScanSB.Begin(this, true);
        }

        /// <summary>
        /// The first message in the Initial phase chooses the starting phase. A folder scan goes
        /// straight to the file scan, a file name containing "[pid" starts the memory scan, and any
        /// other real name starts the system scan. A message whose name is the "..." placeholder
        /// and does not belong to a folder scan leaves the phase Initial.
        /// </summary>
        private void HandleScanProgress(ScanApiProgressEventArgs e)
        {
            var scanSProgress = JsonConvert.DeserializeObject<ScanProgress>(e.Content);
            bool scanningProgressBegins = scanSProgress.FullFilename != "...";

            if (CurrentScanningPhase == ScanningPhase.Initial)
            {
                // First message which contains scan type
                if (CurrentScanType == JalviBex.Api.ScanApiScanType.Folder)
                {
                    InitFileScan();
                }
                else if (scanSProgress.FullFilename.Contains("[pid"))
                {
                    InitMemoryScan();
                }
                else if (scanningProgressBegins)
                {
                    InitSystemScan();
                }

                // The counter storyboard is started on the first message whatever the phase.
                _counterSB.Begin(this, true);

                // Most systems might not have any stuff in memory. This causes that the first progress message
                // can only be the literal "..." which is not a valid file. Skip this "first" callback not showing
                // any progress until actual progress shows up.

                if (!scanningProgressBegins)
                {
                    return;
                }
            }

            // Jumps the running counter animation to its end value before new totals are applied.
            _counterSB.SkipToFill(this);

            _scanProgress = scanSProgress;
            OnUpdateScanningModelValues();
        }

        /// <summary>
        /// Returns the number of seconds left on the active phase's timeline and outputs that
        /// storyboard. When there is no active phase, or its clock has no current time, it returns
        /// the full length and a null storyboard. Example: a clock at 10000 s gives 800.
        /// </summary>
        private double GetEndSpeedRatio(out Storyboard currentSB)
        {
            currentSB = null;
            switch (CurrentScanningPhase)
            {
                case ScanningPhase.MemoryScan:
                    currentSB = _memoryScanSB;
                    break;
                case ScanningPhase.SystemScan:
                    currentSB = _systemScanSB;
                    break;
                case ScanningPhase.FileScan:
                    currentSB = _fileScanSB;
                    break;
                default:
                    return _animationLength;
            }

            TimeSpan timeLeft = TimeSpan.FromSeconds(_animationLength);
            TimeSpan? currentTime = currentSB.GetCurrentTime(this);
            if (!currentTime.HasValue)
            {
                currentSB = null;
                return _animationLength;
            }
            TimeSpan remainingTime = timeLeft - currentTime.Value;
            double RemainingSeconds = remainingTime.TotalSeconds;
            return RemainingSeconds;
        }

        /// <summary>
        /// Replaces the shared infection list with the deserialized one, sorted with malware first,
        /// then spyware, then riskware, then everything else. OrderBy is stable, so items of the
        /// same type keep their received order.
        /// </summary>
        private void HandleScanInfections(ScanApiProgressEventArgs e)
        {
            _logger.Info("ScanProgressEventType.Infections - Content: " + e.Content);
            (Application.Current as App).ScanTaskData.Infections = JsonConvert.DeserializeObject<List<Infection>>(e.Content)
                                                                        .OrderBy(InfectionSortOrder).ToList();

            // When the view model does not allow the exclude action, it is removed from the task
            // data.
            if (!Model.IsAllowedExcludeAction())
            {
                ScanningTaskData.EraseExcludeActions();
            }

            // Sort order by infection type
            int InfectionSortOrder(Infection infection)
            {
                if (infection.InfectionType == SpApiInfectionTypes.Malware) { return 0; }
                if (infection.InfectionType == SpApiInfectionTypes.Spyware) { return 1; }
                if (infection.InfectionType == SpApiInfectionTypes.Riskware) { return 2; }
                return int.MaxValue;
            }

            _logger.Info(string.Format("App.ScanTaskData.Infections.Count: {0}", (Application.Current as App).ScanTaskData.Infections.Count));
            UpdateHarmfulTitle();
        }

        /// <summary>
        /// Handles the final message. An Error result raises the could-not-start event, hides the
        /// window, shows an error box and shuts down. A user stop clears the sectors and navigates
        /// at once. Any other result lets the active storyboard finish first.
        /// </summary>
        private void HandleScanDone(ScanApiProgressEventArgs e)
        {
            _logger.Info("ScanProgressEventType.Done - Content: " + e.Content);
            ScanDone scanStatus = JsonConvert.DeserializeObject<ScanDone>(e.Content);
            (Application.Current as App).ScanTaskData.InfectionsCount = (uint)scanStatus.InfectionCount;

            if (scanStatus.Result == ScanResult.Error)
            {
                _scanEvent.Create(ScanEvent.COULD_NOT_START, null);
                var mainWindow = (MainWindow)Application.Current.MainWindow;
                mainWindow.Visibility = Visibility.Hidden;
                mainWindow.ShowMessageBox("ScanWizard.ScanStartFailedDescription",
                                          System.Windows.MessageBoxButton.OK,
                                          System.Windows.MessageBoxImage.Error);
                Application.Current.Shutdown();
                return;
            }

            if (ScanTaskData.ScanningStoppedByUser)
            {
                StopSectorAnimations(true);
                NavigateToNextPage();
                return;
            }

            // Any result other than Completed or Cancelled marks the scan as incomplete for later
            // pages.
            switch (scanStatus.Result)
            {
                case ScanResult.Completed:
                case ScanResult.Cancelled:
                    break;
                default:
                    (Application.Current as App).ScanTaskData.IncompleteScan = true;
                    break;
            }

            // The remaining seconds become the new speed ratio, so the rest of the sweep plays in
            // a very short time before finalization. Example: 800 seconds left played at ratio
            // 800.
            double RemainingSeconds = GetEndSpeedRatio(out var currentSB);
            UpdateFileCounts((uint)scanStatus.ScannedCount);
            // Set after the phase-specific count update and the storyboard lookup, because both
            // depend on the phase that was running.
            CurrentScanningPhase = ScanningPhase.Done;

            if (currentSB != null)
            {
                _logger.Debug($"SpeedRatio:{RemainingSeconds}");
                currentSB.SetSpeedRatio(this, RemainingSeconds);
                // The wait runs on a pool thread so the UI thread keeps rendering the animation
                // that will release the semaphore.
                ThreadPool.QueueUserWorkItem(WaitStoryboardDone);
            }
            else
            {
                FinalizeScanning();
            }
        }

        /// <summary>
        /// Blocks until a storyboard's Completed handler releases the semaphore, then queues
        /// FinalizeScanning on the UI thread.
        /// </summary>
        private void WaitStoryboardDone(object state)
        {
            _logger.Debug("Waiting progress animation to end");

            _storyboardDoneSemaphore.Wait();

            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                FinalizeScanning();
            }));
        }

        private void StoryboardCompleted(object sender, EventArgs e)
        {
            _logger.Debug("Storyboard completed");

            _storyboardDoneSemaphore.Release();
        }

        private void OnScanProgressInternal(object sender, ScanApiProgressEventArgs e)
        {
            // Invoke blocks the caller until the UI thread has handled the message, so messages
            // are processed one at a time and in order.
            this.Dispatcher.Invoke(new Action(() =>
            {
                OnScanProgress(e);
            }));
        }

        private void OnScanProgress(ScanApiProgressEventArgs e)
        {
            switch (e.Type)
            {
                case ScanProgressEventType.Progress:
                    HandleScanProgress(e);
                    break;
                case ScanProgressEventType.Infections:
                    HandleScanInfections(e);
                    break;
                case ScanProgressEventType.Unknwon:
                    break;
                case ScanProgressEventType.Done:
                    HandleScanDone(e);
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Restarts the one-second counter animation from its previous target to the latest total
        /// item count. It stops re-arming in the Initial, Done and Stopped phases, which ends the
        /// loop.
        /// </summary>
        private void CounterSB_Completed(object sender, EventArgs e)
        {
            switch (CurrentScanningPhase)
            {
                case ScanningPhase.Initial:
                case ScanningPhase.Done:
                case ScanningPhase.Stopped:
                    return;
            }
            _counterAnimation.From = _counterAnimation.To;
            _counterAnimation.To = _scanProgress != null ? _scanProgress.TotalItemCount : 0;

            _counterSB.Begin(this, true);
        }

        /// <summary>
        /// Phase switches are driven by file names. In the memory phase a name without "[pid:"
        /// moves to the system scan. In the system phase a message whose scan type is File moves to
        /// the file scan. The "..." placeholder triggers no switch and is not displayed.
        /// </summary>
        private void OnUpdateScanningModelValues()
        {
            if (!string.IsNullOrEmpty(_scanProgress.FullFilename) && _scanProgress.FullFilename != "...")
            {
                if (_scanningPhase == ScanningPhase.MemoryScan)
                {
                    if (!_scanProgress.FullFilename.Contains("[pid:"))
                    {
                        _logger.Debug("Switching to system scan");
                        OnSwitchScanningPhase();
                    }
                }
                else if (_scanningPhase == ScanningPhase.SystemScan)
                {
                    if (_scanProgress.ScanType == TargetType.File)
                    {
                        _logger.Debug("Switch to file scan");
                        OnSwitchScanningPhase();
                    }
                }
                CurrentFileNameAndPID = _scanProgress.FullFilename;
            }

            ScanTaskData.TotalFileCount = Convert.ToUInt32(_scanProgress.TotalItemCount);
            ScanTaskData.InfectionsCount = Convert.ToUInt32(_scanProgress.InfectionCount);
            UpdateHarmfulTitle();

            // Only progress below 100 retunes the sector speed here; the end of the scan is
            // handled by HandleScanDone.
            if (_scanProgress.Percentage < 100)
            {
                ProgressAnimation(Convert.ToUInt32(_scanProgress.Percentage));
            }
        }

        /// <summary>
        /// The counter is cumulative across phases, so each phase shows its total minus the earlier
        /// phases. Example: 40 memory items and a counter of 100 during the system scan show 60
        /// system items.
        /// </summary>
        private void UpdateFileCounts(uint currentCount)
        {
            switch (CurrentScanningPhase)
            {
                case ScanningPhase.MemoryScan:
                    DisplayMemoryItemCount = currentCount;
                    break;
                case ScanningPhase.SystemScan:
                    DisplaySystemItemCount = currentCount - DisplayMemoryItemCount;
                    break;
                case ScanningPhase.FileScan:
                    DisplayFileItemCount = currentCount - DisplayMemoryItemCount - DisplaySystemItemCount;
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Does nothing while there are no infections, so the initial "no harmful items" text and
        /// success brush stay in place.
        /// </summary>
        private void UpdateHarmfulTitle()
        {
            if (ScanTaskData.InfectionsCount == 0)
            {
                return;
            }

            var last = HarmfulItemsDescription;
            var harmfulTitle = Application.Current.TryFindResource("ScanWizard.HarmfulTitle") as string;
            HarmfulItemsDescription = harmfulTitle.Replace("{0}", ScanTaskData.InfectionsCount.ToString(CultureInfo.CurrentCulture));
            HarmfulItemsDescriptionColor = (Brush)Application.Current.TryFindResource("Brush.Danger");
            // The live region is notified only when the text actually changed, so screen readers
            // are not told the same count again.
            if (last != HarmfulItemsDescription)
            {
                LiveRegion.NotifyChange(HarmfulItemsDescriptionTB);
            }
        }

        /// <summary>
        /// Detaches from progress messages first, so no late message reaches the page after it is
        /// left. Then it fixes the display at 100% and freezes the sectors at their current angles.
        /// </summary>
        private void FinalizeScanning()
        {
            (Application.Current as App).ScanAPI.OnProgress -= OnScanProgressInternal;
            CurrentFileNameAndPID = "...";
            DisplayPercentage = "100%";
            StopSectorAnimations(false);
            Dispatcher.Invoke(new Action(() =>
            {
                NavigateToNextPage();
            }));
        }

        public void ProgressAnimation(uint overallProgress)
        {
            _logger.Debug($"Overall progress={overallProgress}, calculated progress={ScanTaskData.ScanningPercentage}");
            AdjustAnimationSpeed(overallProgress);
        }

        #endregion Progress and Animation

        #region Navigation

        private void NavigateToNextPage()
        {
            if (_popup != null)
            {
                _popup.Close();
            }

            // A null list or a zero count both lead to the end page.
            if (ScanTaskData.InfectionsCount == 0 || ScanTaskData.Infections == null)
            {
                _logger.Info("Navigate to EndPage");
                NavigationService.Navigate(new EndPage(_scanEvent));
                return;
            }

            var cleaningAction = (Application.Current as App).ScanAPIConfig.AutomaticCleaningAction;
            switch (cleaningAction)
            {
                case ScanApiCleaningAction.AskAfterScan:
                    _logger.Info("Navigate to InfectionPage");
                    NavigationService.Navigate(new InfectionPage(_scanEvent));
                    break;
                default:
                    _logger.Info("Navigate to EndPage");
                    NavigationService.Navigate(new EndPage(_scanEvent));
                    break;
            }
        }

        #endregion Navigation

        #region Helper methods

        /// <summary>
        /// Reads the animated values before stopping, because stopping a storyboard drops its
        /// animated values and the properties fall back to their base values. The values read are
        /// then written back, or zeros if resetToZero is set. The memory sector's rotation is
        /// always set to 0, and its white sector is set to almost a full circle.
        /// </summary>
        private void StopSectorAnimations(bool resetToZero)
        {
            double memoryAngle = _memoryScanDonut.Angle;
            double systemAngle = _systemScanDonut.Angle;
            double systemRotation = _systemScanDonut.Rotation;
            double fileAngle = _fileScanDonut.Angle;
            double fileRotation = _fileScanDonut.Rotation;

            if (resetToZero)
            {
                memoryAngle = 0;
                systemAngle = 0;
                systemRotation = 0;
                fileAngle = 0;
                fileRotation = 0;
            }

            _memoryScanSB.Stop(this);
            _systemScanSB.Stop(this);
            _fileScanSB.Stop(this);

            _memoryScanDonut.Angle = memoryAngle;
            _memoryScanDonut.Rotation = 0;

            _systemScanDonut.Angle = systemAngle;
            _systemScanDonut.Rotation = systemRotation;

            _fileScanDonut.Angle = fileAngle;
            _fileScanDonut.Rotation = fileRotation;

            _memoryScanDonutWhite.Rotation = 0;
            _memoryScanDonutWhite.Angle = 359.99990;
        }

        /// <summary>
        /// Compares reported progress with the displayed percentage. If the display is ahead, the
        /// active storyboard is paused by a zero speed ratio. Otherwise the ratio grows with the
        /// gap: 108 times 8, 4, 1.4 or 1 for gaps of at least 20, at least 10, at least 5 and below
        /// 5. Reported 100 uses 108 times 35. Example: reported 47 and displayed 35 give a gap of
        /// 12, so the ratio is 432.
        /// </summary>
        private void AdjustAnimationSpeed(uint overallProgress)
        {
            if (overallProgress < ScanTaskData.ScanningPercentage && CurrentScanningPhase != ScanningPhase.Done)
            {
                _logger.Debug("Setting speedfactor to zero");
                AdjustSBSpeed(0);
                return;
            }

            if (overallProgress != 100)
            {
                uint progress = overallProgress - ScanTaskData.ScanningPercentage;

                double speedFactor;

                switch (progress)
                {
                    case uint n when (progress >= 20):
                        speedFactor = 8;
                        break;

                    case uint n when (progress >= 10 && progress < 20):
                        speedFactor = 4;
                        break;

                    case uint n when (progress >= 5 && progress < 10):
                        speedFactor = 1.4;
                        break;

                    default:
                        speedFactor = 1;
                        break;
                }

                AdjustSBSpeed(108 * speedFactor);
            }
            else
            {
                AdjustSBSpeed(108.0 * 35.0);
            }
        }

        /// <summary>
        /// Last percentage announced to screen readers.
        /// </summary>
        private uint LastProgress { get; set; }

        /// <summary>
        /// Converts the active sector's end position into a percentage. Example: rotation 90 plus
        /// angle 90 gives 180/360, so 50%. The result is truncated to a whole number and stored in
        /// the shared task data; before Done it also retunes the speed against the latest reported
        /// percentage.
        /// </summary>
        private void AngleChanged(object sender, AngleChangedEventArgs e)
        {
            uint angle = (uint)((e.Rotation + e.Angle) * _angleReciprocal * 100);
            DisplayPercentage = string.Format("{0}%", angle);
            ScanTaskData.ScanningPercentage = angle;

            if (CurrentScanningPhase != ScanningPhase.Done)
            {
                uint progress = 0;
                if (_scanProgress != null)
                {
                    progress = (uint)_scanProgress.Percentage;
                }
                AdjustAnimationSpeed(progress);
            }

            // Notify every 5%
            if (LastProgress != angle && angle % 5 == 0)
            {
                LiveRegion.NotifyChange(ProgressPercentageTB);
                LastProgress = angle;
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string name)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(name));
            }
        }

        /// <summary>
        /// Configures a coloured sector of radius 120 and a background-coloured sector, both
        /// starting at the given rotation. It adds two animations that sweep their angles from 0 to
        /// 3.6 times the percentage over the full timeline, and places both on the canvas with the
        /// coloured one above. Example: 75% gives 270 degrees. The coloured sector's angle changes
        /// drive AngleChanged.
        /// </summary>
        private void CreateSector(ref Sector targetDonut, ref Sector targetDonutWhite, double percentage, double rotation, Brush fill, Storyboard storyboard)
        {
            double angle = 3.6 * percentage;

            targetDonut.CentreX = 0;
            targetDonut.CentreY = 0;
            targetDonut.Radius = 120;

            targetDonut.Angle = 0;
            targetDonut.Rotation = rotation;

            targetDonut.Fill = fill;
            targetDonut.OnSectorAngleChanged += AngleChanged;

            targetDonutWhite.CentreX = 0;
            targetDonutWhite.CentreY = 0;

            // The radius is half the primary screen's diagonal plus 50, rounded up. Example:
            // 1920x1080 gives sqrt(921600 + 291600) ≈ 1101.5, plus 50, so 1152.
            targetDonutWhite.Radius = Math.Ceiling(Math.Sqrt((Math.Ceiling(
                SystemParameters.PrimaryScreenWidth / 2.0 * (SystemParameters.PrimaryScreenWidth / 2.0))) +
                 Math.Ceiling(SystemParameters.PrimaryScreenHeight / 2.0 *
                 (SystemParameters.PrimaryScreenHeight / 2.0))) + 50);
            targetDonutWhite.Angle = 0;
            targetDonutWhite.Rotation = rotation;

            targetDonutWhite.Fill = TryFindResource("Brush.Window.Background") as Brush;

            var attackAnim = new DoubleAnimation { From = 0, To = angle };
            var decayAnim = new DoubleAnimation { From = 0, To = angle };

            attackAnim.Duration = new Duration(TimeSpan.FromSeconds(_animationLength));
            decayAnim.Duration = new Duration(TimeSpan.FromSeconds(_animationLength));

            storyboard.Children.Add(attackAnim);
            storyboard.Children.Add(decayAnim);

            Storyboard.SetTarget(decayAnim, targetDonutWhite);
            Storyboard.SetTarget(attackAnim, targetDonut);

            Storyboard.SetTargetProperty(decayAnim, new PropertyPath(Sector.AngleProperty));
            Storyboard.SetTargetProperty(attackAnim, new PropertyPath(Sector.AngleProperty));

            Panel.SetZIndex(targetDonutWhite, 50);
            Panel.SetZIndex(targetDonut, 75);

            LighthouseCanvas.Children.Add(targetDonutWhite);
            LighthouseCanvas.Children.Add(targetDonut);
        }

        /// <summary>
        /// Pauses the finishing phase's storyboard and starts the next sector where the previous
        /// ones end. Example: a memory angle of 90 leaves 75% and starts the system sector at
        /// rotation 90. Detaching AngleChanged leaves only the new sector driving the displayed
        /// percentage.
        /// </summary>
        private void OnSwitchScanningPhase()
        {
            if (_scanningPhase == ScanningPhase.MemoryScan)
            {
                _memoryScanSB.Pause(this);
                _remainingPercentage = 100 - (_memoryScanDonut.Angle / 360 * 100);
                _currentRotation = _memoryScanDonut.Angle;
                _memoryScanDonut.OnSectorAngleChanged -= AngleChanged;
                _memoryScanSB.Completed -= StoryboardCompleted;
                CreateSystemScanDonut();
                _systemScanSB.Begin(this, true);
                CurrentScanningPhase = ScanningPhase.SystemScan;

                ChangeThinSpinnerColor();
                return;
            }

            if (_scanningPhase == ScanningPhase.SystemScan)
            {
                _systemScanSB.Pause(this);

                // The rotation adds up both earlier angles, and the remaining share subtracts both
                // as percentages.
                _currentRotation = _memoryScanDonut.Angle + _systemScanDonut.Angle;
                _remainingPercentage = 100 - ((_memoryScanDonut.Angle * _angleReciprocal * 100)
                                                    + (_systemScanDonut.Angle * _angleReciprocal * 100));
                _systemScanDonut.OnSectorAngleChanged -= AngleChanged;
                CreateFileScanDonut();

                _fileScanSB.Begin(this, true);
                CurrentScanningPhase = ScanningPhase.FileScan;

                ChangeThinSpinnerColor();
                return;
            }
        }

        /// <summary>
        /// Applies the ratio to the memory or system storyboard in those phases; every other phase,
        /// Initial and Done included, targets the file storyboard.
        /// </summary>
        private void AdjustSBSpeed(double speedMultiplier)
        {
            _logger.Debug($"State={_scanningPhase}, speedfactor={speedMultiplier}");

            if (_scanningPhase == ScanningPhase.MemoryScan)
            {
                _memoryScanSB.SetSpeedRatio(this, speedMultiplier);
                return;
            }

            if (_scanningPhase == ScanningPhase.SystemScan)
            {
                _systemScanSB.SetSpeedRatio(this, speedMultiplier);
                return;
            }

            var currentScanSB = _fileScanSB;
            currentScanSB.SetSpeedRatio(this, speedMultiplier);
        }

        private void CreateMemoryScanDonut()
        {
            var newFill = new SolidColorBrush { Color = (Color)FindResource("Color.MemoryScan") };
            // Just under 100% keeps the sweep below a full 360 degrees.
            CreateSector(ref _memoryScanDonut, ref _memoryScanDonutWhite, 99.99900, _currentRotation, newFill, _memoryScanSB);
        }

        private void CreateSystemScanDonut()
        {
            var newFill = new SolidColorBrush { Color = (Color)FindResource("Color.SystemScan") };
            // The system sector may only cover what the memory sector left free.
            CreateSector(ref _systemScanDonut, ref _systemScanDonutWhite, _remainingPercentage, _currentRotation, newFill, _systemScanSB);
            _systemScanSB.Completed += StoryboardCompleted;
        }

        private void CreateFileScanDonut()
        {
            var newFill = new SolidColorBrush { Color = (Color)FindResource("Color.FileScan") };
            var apiScanType = (Application.Current as App).ScanAPIConfig.ScanType;
            if (apiScanType == ScanApiScanType.Folder)
            {
                CreateSector(ref _fileScanDonut, ref _fileScanDonutWhite, 99.999, _currentRotation, newFill, _fileScanSB);
            }
            else
            {
                // Outside folder scans the system storyboard stops releasing the semaphore, so
                // only the file storyboard can signal the end of the scan.
                _systemScanSB.Completed -= StoryboardCompleted;
                CreateSector(ref _fileScanDonut, ref _fileScanDonutWhite, _remainingPercentage, _currentRotation, newFill, _fileScanSB);
            }
            _fileScanSB.Completed += StoryboardCompleted;
        }

        private void StartSystemAndFileLabelsAnimation()
        {
            _logger.Info("Animation started");
            var labelSB = FindResource("SystemLabelsMoveUp") as BeginStoryboard;
            labelSB.Storyboard.Begin();
            var fileLabelSB = FindResource("FileLabelMoveDown") as BeginStoryboard;
            fileLabelSB.Storyboard.Begin();
        }

        /// <summary>
        /// Replaces the Color.ThinStatic resource with a gradient in the current phase's colours.
        /// Phases other than system and file scan get a gradient with no stops.
        /// </summary>
        private void ChangeThinSpinnerColor()
        {
            GradientStopCollection stops = new GradientStopCollection();
            if (_scanningPhase == ScanningPhase.SystemScan)
            {
                stops.Add(new GradientStop((Color)FindResource("Color.SystemScan"), 0));
                stops.Add(new GradientStop((Color)FindResource("Color.SystemScan.Light"), 0.5));
                stops.Add(new GradientStop((Color)FindResource("Color.SystemScan"), 1));
            }
            else if (_scanningPhase == ScanningPhase.FileScan)
            {
                stops.Add(new GradientStop((Color)FindResource("Color.FileScan"), 0));
                stops.Add(new GradientStop((Color)FindResource("Color.FileScan.Light"), 0.5));
                stops.Add(new GradientStop((Color)FindResource("Color.FileScan"), 1));
            }

            var tmpLinearGradientBrush = new LinearGradientBrush(stops);

            this.Resources["Color.ThinStatic"] = tmpLinearGradientBrush;
        }

        /// <summary>
        /// Starts the label movement storyboards when the file labels become visible after the
        /// Initial phase, except in folder scans.
        /// </summary>
        private void FileScanLabels_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (CurrentScanningPhase == ScanningPhase.Initial || e.NewValue == e.OldValue)
            {
                return;
            }

            bool isDisplayed;
            if (e.NewValue is bool)
            {
                isDisplayed = (bool)e.NewValue;
            }
            else
            {
                return;
            }

            if (isDisplayed)
            {
                var apiScanType = (Application.Current as App).ScanAPIConfig.ScanType;
                if (apiScanType != ScanApiScanType.Folder)
                {
                    StartSystemAndFileLabelsAnimation();
                }
            }
        }

        #endregion Helper methods
    }
}

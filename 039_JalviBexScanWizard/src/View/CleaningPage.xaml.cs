/*
 * Runs the cleaning step of the scan wizard and shows its progress as an animated donut. The
 * constructor hands the serialized infection list to the scan API, subscribes to its progress
 * events and starts a three-hour storyboard that sweeps a sector almost all the way round. Each
 * progress event changes the storyboard's speed so the drawn percentage catches up with the
 * reported one. When cleaning is done, the storyboard is sped up to finish; a pool thread waits on
 * a semaphore released by the storyboard's Completed event. It then runs the exclusion handler on
 * the UI thread and navigates to the end page.
 */
using JalviBex.Api;
using JalviBex.ScanWizard.ScanApiHandlers;
using Newtonsoft.Json;
using System;
using System.Collections.Concurrent;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace JalviBex.ScanWizard.View
{
    public partial class CleaningPage : Page, INotifyPropertyChanged, IDisposable
    {
        private static readonly NLog.Logger _logger = NLog.LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Turns the swept angle in degrees into a fraction of a full turn.
        /// </summary>
        private const double _angleReciprocal = 1 / 360.0;
        /// <summary>
        /// Storyboard duration in seconds: 180 × 60 = 10800 s, or 108 s per percent at speed ratio
        /// 1.
        /// </summary>
        private const double _animationLenght = 180 * 60;

        private static ScanApi ScanAPI => ((App)Application.Current).ScanAPI;
        private static ScanningTaskData ScanTaskData => ((App)Application.Current).ScanTaskData;
        private JalviBex.ScanWizard.ScanApiHandlers.CleaningHandler _cleaningHandler = new JalviBex.ScanWizard.ScanApiHandlers.CleaningHandler();

        /// <summary>
        /// Starts with no count and allows at most one; StoryboardCompleted releases it and
        /// WaitStoryboardDone waits on it.
        /// </summary>
        private SemaphoreSlim _storyboardDoneSemaphore = new SemaphoreSlim(0, 1);
        private ExclusionHandler _exclusionHandler;

        public string CleaningPercentage
        {
            get => ScanTaskData.CleaningPercentageStr;
            set
            {
                ScanTaskData.CleaningPercentageStr = value;
                OnPropertyChanged(nameof(CleaningPercentage));
            }
        }

        private string _cleaningDescription;
        public string HandlingDescription
        {
            get => _cleaningDescription;
            set
            {
                _cleaningDescription = value;
                OnPropertyChanged(nameof(HandlingDescription));
            }
        }

        private Color _ellipseRadiantColor;
        public Color EllipseRadiantColor
        {
            get => _ellipseRadiantColor;
            set
            {
                _ellipseRadiantColor = value;
                OnPropertyChanged(nameof(EllipseRadiantColor));
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged(string name)
        {
            // Reads the current delegate list atomically so a handler removed meanwhile on another
            // thread does not leave a null to invoke.
            var handler = Interlocked.CompareExchange(ref PropertyChanged, null, null);
            handler?.Invoke(this, new PropertyChangedEventArgs(name));
        }

        private readonly IScanEvent _scanEvent;

        private Sector _cleaningDonut = new Sector();
        private Sector _cleaningDonutWhite = new Sector();
        private readonly Storyboard _cleaningSB = new Storyboard();

        public CleaningPage(IScanEvent scanEvent)
        {
            _scanEvent = scanEvent;
            InitializeComponent();
            switch (JalviBex.Styles.ColorModeManager.Mode)
            {
                case Styles.ColorMode.Dark:
                    EllipseRadiantColor = (TryFindResource("Brush.Gray.400") as SolidColorBrush).Color;
                    break;
                case Styles.ColorMode.HighContrast:
                    var background = TryFindResource("Brush.Window.Background") as SolidColorBrush;
                    // If lightening leaves the background unchanged (for example, it is already at
                    // full brightness), darken it instead so the ellipse still stands out.
                    var color = background.Color.Lighten(15);
                    if (color == background.Color)
                    {
                        color = color.Darken(15);
                    }
                    EllipseRadiantColor = color;
                    break;
                default:
                    EllipseRadiantColor = (TryFindResource("Brush.Gray.25") as SolidColorBrush).Color;
                    break;
            }
            DataContext = this;
            // Seeds the displayed percentage that AdjustAnimationSpeed compares reported progress
            // against.
            ScanTaskData.CleaningPercentage = 1;
            ScanAPI.OnProgress += OnCleaningProgressInternal;

            var allInfecs = JsonConvert.SerializeObject(ScanTaskData.Infections);
            _logger.Info($"Infections to clean: {allInfecs}");
            ScanAPI.RemoveInfections(allInfecs);
            // Infections are cleared once they have been passed to the API.
            ScanTaskData.Infections = null;

            CreateAndStartCleaningDonut();
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                _logger.Debug($"Disposing CleaningPage");
                // Both fields are set to null after disposal, so later calls that use them fail
                // rather than touching disposed objects.
                _storyboardDoneSemaphore.Dispose();
                _storyboardDoneSemaphore = null;
                _cleaningHandler.Dispose();
                _cleaningHandler = null;
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Returns the speed ratio that finishes the rest of the storyboard in about one second:
        /// remaining seconds at ratio r take remaining / r seconds. For example, 2700 s elapsed
        /// leaves 8100 s, and ratio 8100 ends it in 1 s. With no current time, it falls back to
        /// 5400.
        /// </summary>
        private double GetEndSpeedRatio()
        {
            var dur = TimeSpan.FromSeconds(_animationLenght);
            var curr = _cleaningSB.GetCurrentTime(this);
            if (curr is null)
            {
                return _animationLenght / 2;
            }

            var remaining = dur - (TimeSpan)curr;
            return remaining.TotalSeconds;
        }

        private void OnCleaningProgressInternal(object sender, ScanApiProgressEventArgs e)
        {
            // Progress may be raised off the UI thread; Invoke runs the handler on the dispatcher
            // and blocks the raising thread until it returns.
            Dispatcher.Invoke(() => OnCleaningProgress(e));
        }

        private void OnCleaningProgress(ScanApiProgressEventArgs e)
        {
            if (e.Type == ScanProgressEventType.CleaningProgress)
            {
                UpdateHandledDescription();
                ProgressAnimation(Convert.ToUInt32(ScanTaskData.CleaningProgress.Percentage));
            }

            if (e.Type == ScanProgressEventType.CleaningDone)
            {
                _cleaningSB.SetSpeedRatio(this, GetEndSpeedRatio());
                // Waiting on the UI thread would block the storyboard that must release the
                // semaphore, so the wait runs on a pool thread.
                ThreadPool.QueueUserWorkItem(WaitStoryboardDone);
            }
        }

        private void WaitStoryboardDone(object state)
        {
            _logger.Debug($"Waiting progress animation to end");

            // Blocks until StoryboardCompleted releases the semaphore.
            _storyboardDoneSemaphore.Wait();

            Dispatcher.BeginInvoke(new Action(() =>
            {
                CleaningEnded();
            }));
        }

        /// <summary>
        /// Update number of handled/total number of infections.
        /// Has to be called from main thread.
        /// </summary>
        private void UpdateHandledDescription()
        {
            var res = Application.Current.TryFindResource("ScanWizard.CleaningStatusMany") as string;
            HandlingDescription = string.Format(CultureInfo.CurrentCulture, res, ScanTaskData.CleaningProcessed, ScanTaskData.InfectionsCount);
            LiveRegion.NotifyChange(DescriptionTextBox);
        }

        public void ProgressAnimation(uint overallProgress)
        {
            AdjustAnimationSpeed(overallProgress);
        }

        private void CleaningEnded()
        {
            // Unsubscribes before the exclusion step so no further progress events reach this
            // page.
            ScanAPI.OnProgress -= OnCleaningProgressInternal;

            _exclusionHandler = new ExclusionHandler();
            _exclusionHandler.Done += ExclusionHandler_Done;
            _exclusionHandler.Execute();
        }

        private void ExclusionHandler_Done(object sender, ExcludeEventArgs e)
        {
            _exclusionHandler.Done -= ExclusionHandler_Done;

            // Navigation only happens after exclusions report done.
            NavigationService.Navigate(new EndPage(_scanEvent));
        }

        private void AdjustAnimationSpeed(uint overallProgress)
        {
            // If reported progress is behind the drawn percentage, the animation keeps creeping at
            // half speed instead of stopping or going backwards.
            if (overallProgress < ScanTaskData.CleaningPercentage)
            {
                _cleaningSB.SetSpeedRatio(this, 0.5);
                return;
            }

            var deltaPercent = overallProgress - ScanTaskData.CleaningPercentage;

            // At ratio 108, one percent of the 10800 s animation takes 1 s, so the gap closes in
            // about one second. For example, reported 40 and drawn 30 give ratio 1080, so each
            // percent takes 0.1 s.
            var speedRatio = 108.0 * deltaPercent;
            _cleaningSB.SetSpeedRatio(this, speedRatio);
        }

        /// <summary>
        /// Creates cleaning donut object and animates it.
        /// </summary>
        private void CreateAndStartCleaningDonut()
        {
            SolidColorBrush constBrush = new SolidColorBrush()
            {
                Color = (Color)FindResource("Color.MemoryScan")
            };
            // 99.999 percent gives a final angle of about 359.996 degrees, just short of a full
            // circle.
            CreateSector(ref _cleaningDonut, ref _cleaningDonutWhite, 99.999, 0, constBrush, _cleaningSB);
            _cleaningSB.Completed += StoryboardCompleted;
            _cleaningSB.Begin(this, true);
        }

        private void StoryboardCompleted(object sender, EventArgs e)
        {
            // Lets the waiting pool thread in WaitStoryboardDone continue.
            _storyboardDoneSemaphore.Release();
        }

        private void AngleChanged(object sender, AngleChangedEventArgs e)
        {
            // Truncates the swept fraction to a whole percent. For example, rotation 0 and angle
            // 180 give 180 / 360 × 100 = 50.
            var percentInt = (uint)((e.Rotation + e.Angle) * _angleReciprocal * 100);

            CleaningPercentage = $"{percentInt}%";
            // Feeds the value AdjustAnimationSpeed measures the reported progress against.
            ScanTaskData.CleaningPercentage = percentInt;
            // only update periodically
            if (percentInt % 5 == 0)
            {
                LiveRegion.NotifyChange(CleaningPercentageTB);
            }
        }

        private void CreateSector(ref Sector targetDonut,
                   ref Sector targetDonutWhite,
                   double percentage,
                   double rotation,
                   Brush fill,
                   Storyboard storyboard)
        {
            var angle = 3.6 * percentage;

            targetDonut.CentreX = 0;
            targetDonut.CentreY = 0;
            targetDonut.Radius = 120;
            targetDonut.Angle = 0;
            targetDonut.Rotation = rotation;
            targetDonut.Fill = fill;

            // Only the coloured sector reports angle changes, so the percentage is computed once
            // per frame rather than twice.
            targetDonut.OnSectorAngleChanged += AngleChanged;

            targetDonutWhite.CentreX = 0;
            targetDonutWhite.CentreY = 0;
            // Half the primary screen's diagonal, rounded up, plus 50. For example, 1920 × 1080
            // gives sqrt(921600 + 291600) ≈ 1101.45, rounded up to 1102, plus 50 = 1152. The
            // background-coloured sector therefore covers the whole screen area it sweeps.
            targetDonutWhite.Radius = Math.Ceiling(Math.Sqrt(Math.Ceiling(SystemParameters.PrimaryScreenWidth / 2 * (SystemParameters.PrimaryScreenWidth / 2)) + Math.Ceiling(SystemParameters.PrimaryScreenHeight / 2 * (SystemParameters.PrimaryScreenHeight / 2)))) + 50;
            targetDonutWhite.Angle = 0;
            targetDonutWhite.Rotation = rotation;
            targetDonutWhite.Fill = TryFindResource("Brush.Window.Background") as Brush;

            // rotation animation
            var rotationDA = new DoubleAnimation
            {
                From = 0,
                To = angle
            };
            // The second animation drives the large background sector through the same angle over
            // the same duration, so both sweep in step.
            var rotationFillDA = new DoubleAnimation
            {
                From = 0,
                To = angle,
            };
            rotationDA.Duration = new Duration(TimeSpan.FromSeconds(_animationLenght));
            rotationFillDA.Duration = new Duration(TimeSpan.FromSeconds(_animationLenght));

            // add animations to storyboard
            storyboard.Children.Add(rotationDA);
            storyboard.Children.Add(rotationFillDA);
            Storyboard.SetTarget(rotationFillDA, targetDonutWhite);
            Storyboard.SetTarget(rotationDA, targetDonut);
            Storyboard.SetTargetProperty(rotationFillDA, new PropertyPath(Sector.AngleProperty));
            Storyboard.SetTargetProperty(rotationDA, new PropertyPath(Sector.AngleProperty));

            // z-index white sector stays under sector
            Panel.SetZIndex(targetDonutWhite, 50);
            // The coloured sector has the higher z-index, so it draws on top of the background
            // sector.
            Panel.SetZIndex(targetDonut, 75);

            CleaningCanvas.Children.Add(targetDonutWhite);
            CleaningCanvas.Children.Add(targetDonut);
        }

        private void OnStopCleaning(object sender, EventArgs e)
        {
            _logger.Info("Aborting");
            // A failed abort is only logged; nothing is retried.
            if (!ScanAPI.AbortScan())
            {
                _logger.Warn("Failed to abort scan");
            }

            ((App)Application.Current).ProductUpdatePreventer.Prevent = false;
        }
    }
}

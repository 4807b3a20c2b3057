/*
 * Shows a view model chosen from settings read through a CosmosApi connection. The constructor
 * tries once to connect and shows a DefaultMainWindowViewModel on failure; a one-second
 * thread-pool timer then retries InitializeDataContext until the connection exists.
 * MainDataContextChanged runs on the UI thread, builds the settings source once, and subscribes so
 * that changes to the setup-done or product-id setting run it again and swap the view model. _lock
 * guards _cosmos, _timer and the attempt counter, which are shared between the UI and timer
 * threads. The window places itself in a work-area corner, closes when it loses activation, and on
 * close stops the timer, unsubscribes and releases the settings and the connection.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using NLog;

using JalviBex.Api;
using JalviBex.UI.Main.Corporate.ViewModel;

namespace JalviBex.UI.Main.Corporate
{
    public sealed partial class MainWindow : IDisposable
    {
        /// <summary>
        /// Caps logging of failed attempts: counter values 0 to 9 log the exception, the value 10
        /// logs one summary and moves to 11, and later failures log nothing.
        /// </summary>
        const uint _initializeErrorLogLimit = 10;

        private const string _setupDoneSettingName = "status.windows.secl.subscription.setup_done";
        /// <summary>
        /// The same product-id setting name is read by BaseMainWindowViewModel.
        /// </summary>
        private const string _productIdSettingName = "windows.secl.subscriptions.product_id";

        private readonly object _lock = new object();
        private readonly TimeSpan _initializeInterval = TimeSpan.FromSeconds(1);
        private readonly List<SubscriptionId> _subscriptions = new List<SubscriptionId>();
        /// <summary>
        /// Failed attempts since the last success; read and changed only under _lock.
        /// </summary>
        private volatile uint _initializeAttemptCounter;
        /// <summary>
        /// Retry timer, null whenever no retry is pending.
        /// </summary>
        private Timer _timer;
        private CosmosApi _cosmos;
        private ISettings _settings;
        /// <summary>
        /// The view model built from settings, kept apart from DataContext, which may hold a
        /// placeholder instead.
        /// </summary>
        private IMainWindowData _dataContext;
        /// <summary>
        /// Set in OnClosing so that deactivation during closing does not call Close a second time.
        /// </summary>
        private bool _isClosing;

        public MainWindow()
        {
            InitializeComponent();

            // ActualWidth and ActualHeight are still zero at construction, so the call at the end
            // of the constructor only places the window roughly; Loaded and SizeChanged redo it
            // with real sizes.
            Loaded += (s, e) => PositionWindow();
            SizeChanged += (o, e) => PositionWindow();

            if (!InitializeDataContext())
            {
                DataContext = new DefaultMainWindowViewModel();
            }

            PositionWindow();
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        private void Dispose(bool disposing)
        {
            if (!disposing) { return; }

            // Stop retries first so that no new attempt is scheduled while the fields are
            // released.
            StopInitializeTimer();

            (DataContext as IDisposable)?.Dispose();
            DataContext = null;

            // Subscriptions were made through _settings, so they are removed before _settings is
            // disposed.
            foreach (var subscription in _subscriptions)
            {
                _settings.UnsubscribeIgnoreConnectionErrors(subscription);
            }
            _subscriptions.Clear();

            (_settings as IDisposable)?.Dispose();
            _settings = null;

            if (_cosmos != null)
            {
                _cosmos.Dispose();
                _cosmos = null;
            }
        }

        static NLog.Logger _logger = LogManager.GetCurrentClassLogger();

        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {
            _isClosing = true;
            base.OnClosing(e);
        }

        /// <summary>
        /// Losing activation closes the window; the _isClosing check skips this when the
        /// deactivation comes from closing itself.
        /// </summary>
        protected override void OnDeactivated(EventArgs e)
        {
            if (!_isClosing)
            {
                Close();
            }
            base.OnDeactivated(e);
        }

        private void PositionWindow()
        {
            // Gap between the window and the work-area edge. Example: with a work-area right edge
            // of 1920 and a window 400 wide, Left = 1920 - 400 - 12 = 1508.
            const double border = 12.0;

            var workArea = SystemParameters.WorkArea;
            // With no IMainWindowData context, for example while setup is not done, the window
            // keeps its current position.
            if (!(DataContext is IMainWindowData data)) { return; }
            // A left taskbar puts the window bottom-left, a top taskbar top-right, and a right or
            // bottom taskbar bottom-right.
            switch (data.TaskBarPosition)
            {
                case TaskBarPosition.Left:
                    Left = workArea.Left + border;
                    Top = workArea.Bottom - ActualHeight - border;
                    break;
                case TaskBarPosition.Right:
                    Left = workArea.Right - ActualWidth - border;
                    Top = workArea.Bottom - ActualHeight - border;
                    break;
                case TaskBarPosition.Top:
                    Left = workArea.Right - ActualWidth - border;
                    Top = workArea.Top + border;
                    break;
                case TaskBarPosition.Bottom:
                    Left = workArea.Right - ActualWidth - border;
                    Top = workArea.Bottom - ActualHeight - border;
                    break;
            }
        }

        protected override void OnClosed(EventArgs e)
        {
            // App.Dispose calls Dispose again later; by then the timer, subscriptions, settings
            // and connection are already null or empty, so nothing is released twice.
            Dispose(true);
        }

        private bool InitializeDataContext()
        {
            // Creating CosmosApi is the step that can fail here; MainDataContextChanged catches
            // its own errors and restarts the timer itself, so reaching it counts as success.
            try
            {
                lock (_lock)
                {
                    if (_cosmos == null)
                    {
                        _cosmos = new CosmosApi(CosmosScope.System, Assembly.GetEntryAssembly().GetName().Name);
                    }
                    StopInitializeTimer();
                    _initializeAttemptCounter = 0;
                }

                MainDataContextChanged();

                return true;
            }
            catch (Exception e)
            {
                lock (_lock)
                {
                    if (_initializeAttemptCounter < _initializeErrorLogLimit)
                    {
                        _logger.Info(e, "Failed to initialize data context");

                        _initializeAttemptCounter++;
                    }
                    else if (_initializeAttemptCounter == _initializeErrorLogLimit)
                    {
                        _logger.Info($"Failed to initialize data context during {_initializeAttemptCounter} attempts. " +
                            "Further errors will not be logged to not spam the log.");

                        _initializeAttemptCounter++;
                    }

                    // Each failure requests the timer; StartInitializeTimer does nothing if it is
                    // already running, so one periodic timer keeps retrying.
                    StartInitializeTimer();
                }
            }

            return false;
        }

        /// <summary>
        /// Lets the method re-post itself through Dispatcher.BeginInvoke.
        /// </summary>
        private delegate void DataContextChangedHandler();

        private void MainDataContextChanged()
        {
            // Called from the timer thread and from setting callbacks; DataContext belongs to the
            // UI thread, so the call is re-posted there and this one returns without waiting.
            if (!Dispatcher.CheckAccess())
            {
                _logger.Debug("Dispatch notification to the UI thread");

                Dispatcher.BeginInvoke(new DataContextChangedHandler(MainDataContextChanged));
                return;
            }

            try
            {
                // A placeholder replaces DataContext before the old view model is disposed, so
                // bindings never point at a disposed object.
                if (_dataContext != null)
                {
                    if (!(DataContext is DefaultMainWindowViewModel))
                    {
                        DataContext = new DefaultMainWindowViewModel();
                    }

                    (_dataContext as IDisposable)?.Dispose();
                    _dataContext = null;
                }

                // The settings source and its subscriptions are created only on the first pass
                // that gets this far; later passes reuse them.
                if (_settings == null)
                {
                    CosmosApi cosmos;

                    lock (_lock)
                    {
                        // Without a connection, schedule a retry instead of building settings.
                        if (_cosmos == null)
                        {
                            StartInitializeTimer();
                            return;
                        }
                        cosmos = _cosmos;
                    }

                    _settings = new CachingSettingsApi(new SettingsApi(cosmos), true);

                    var setupDone = _settings.GetValue<bool>(_setupDoneSettingName, false);

                    // The setup-done subscription is needed only until setup finishes; the
                    // product-id subscription is always added.
                    if (!setupDone)
                    {
                        _subscriptions.Add(
                            _settings.Subscribe(_setupDoneSettingName, settingName => MainDataContextChanged()));
                    }

                    _subscriptions.Add(
                        _settings.Subscribe(_productIdSettingName, settingName => MainDataContextChanged()));
                }

                var productId = _settings.GetValue<int>(_productIdSettingName);
                var isSetupDone = _settings.GetValue<bool>(_setupDoneSettingName);

                // Until setup is done, _dataContext stays null, so DataContext is cleared below
                // and the window is not repositioned.
                if (isSetupDone)
                {
                    // Product ids 50, 74, 200 and 201 use RdrMainWindowViewModel, 75 uses
                    // RadarMainWindowViewModel, and any other id uses MainWindowViewModel.
                    switch (productId)
                    {
                        case 50:
                        case 74:
                        case 200:
                        case 201:
                            _dataContext = new RdrMainWindowViewModel(_settings);
                            break;

                        case 75:
                            _dataContext = new RadarMainWindowViewModel(_settings);
                            break;

                        default:
                            _dataContext = new MainWindowViewModel(_settings);
                            break;
                    }
                    _logger.Info("Data context was initialized successfully");
                }

                DataContext = _dataContext;
            }
            catch (Exception e)
            {
                // On failure the placeholder is shown and the timer retries; once
                // InitializeDataContext succeeds again it stops the timer.
                _logger.Error(e, "Failed to initialize data context");

                DataContext = new DefaultMainWindowViewModel();
                StartInitializeTimer();
            }

            // The new context may report a different taskbar position.
            PositionWindow();
        }

        protected override void OnMouseDown(MouseButtonEventArgs e)
        {
            // Any mouse press on the window closes the current view model's popups.
            _dataContext?.ClosePopups();
        }

        private void StartInitializeTimer()
        {
            lock (_lock)
            {
                if (_timer == null)
                {
                    // The first tick comes after one second, then every second, on a thread-pool
                    // thread.
                    _timer = new Timer(state => InitializeDataContext(), null, _initializeInterval, _initializeInterval);
                }
            }
        }

        private void StopInitializeTimer()
        {
            lock (_lock)
            {
                if (_timer != null)
                {
                    _timer.Dispose();
                    _timer = null;
                }
            }
        }


        /// <summary>
        /// Buttons clicking handler
        /// </summary>
        /// <param name="sender">Sender control.</param>
        /// <param name="e">Event.</param>
        void ButtonsClickHandler(object sender, RoutedEventArgs e)
        {
            _dataContext?.ClosePopups();
        }
    }
}

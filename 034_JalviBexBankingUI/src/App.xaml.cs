/*
 * Starts the banking UI. One MainWindow is placed over the working area of every screen, and the
 * primary screen's window also gets an AppBar whose taskbar changes resize all windows. A one-shot
 * timer polls the IPC channel once a second. Each reply is cast to IpcCode and, on the UI
 * dispatcher, either closes the windows or switches them into remote access mode. Polling stops
 * after a Close reply, and OnExit disposes the update listener, IPC client, app bar and timer.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Timers;
using System.Windows;
using System.Windows.Forms;

using JalviBex.Api;

using NLog;

namespace JalviBex.BankingUI
{
    public partial class App : System.Windows.Application, IDisposable
    {
        /// <summary>
        /// The integer result of an IPC reply is cast straight to this enum, so member order fixes
        /// the values: Close is 0, Session 1 and RemoteAccessMode 2. Session triggers no action in
        /// OnTick beyond continuing to poll.
        /// </summary>
        enum IpcCode
        {
            Close,
            Session,
            RemoteAccessMode
        }

        private static readonly Logger _logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Close raises this event on every window.
        /// </summary>
        public static readonly RoutedEvent CloseRequestedEvent = EventManager.RegisterRoutedEvent("CloseRequested", RoutingStrategy.Tunnel, typeof(EventHandler), typeof(App));

        private AppBar _appBar;
        private List<MainWindow> _windows = new List<MainWindow>();
        private ProductUpdateListener _productUpdateListener;

        private readonly IpcClient _ipcClient;

        private readonly System.Timers.Timer _timer;

        public App()
        {
            _ipcClient = new IpcClient("prilarix", IpcChannelOwner.Administrator);
            
            InitializeComponent();

            _productUpdateListener = new ProductUpdateListener( "JalviBex.BankingUI", null );
            _productUpdateListener.StartListening();
            
            // AutoReset is false, so the timer fires once per Start. OnTick restarts it when it
            // finishes, so polls never overlap, even when a reply waits the full 5 second timeout.
            _timer = new System.Timers.Timer(new TimeSpan(0, 0, 1).TotalMilliseconds);
            _timer.Elapsed += OnTick;
            _timer.AutoReset = false;
            _timer.Start();
        }

        /// <summary>
        /// Runs on a thread-pool thread, so it can block on the IPC reply but must send UI work
        /// through the dispatcher.
        /// </summary>
        private void OnTick(object sender, EventArgs e)
        {
            // Any exception from the request or the wait leaves this default in place, so a failed
            // exchange closes the UI.
            IpcCode ipcCode = IpcCode.Close;
            try
            {
                Task<IpcResponse> task = _ipcClient.SendMessageAsync(0, null, new TimeSpan(0, 0, 5));
                task.Wait();
                ipcCode = (IpcCode)task.Result.Result;
            }
            catch (Exception exception)
            {
                _logger.Error(exception);
            }

            _logger.Debug($"Received IPC code {ipcCode}" );

            if (ipcCode == IpcCode.Close)
            {
                Current.Dispatcher.Invoke(() =>
                {
                    IpcClose();
                });
                // Returning here skips the restart at the end, so no further polls happen after a
                // close.
                return;
            }

            if (ipcCode == IpcCode.RemoteAccessMode)
            {
                Current.Dispatcher.Invoke(() =>
                {
                    IpcRemoteAccessMode();
                });
            }
            
            _timer.Start();
        }

        protected override void OnStartup(StartupEventArgs e)
        {
            int screenWidth = Screen.PrimaryScreen.Bounds.Width;
            int screenHeight = Screen.PrimaryScreen.Bounds.Height;

            double windowWidth = SystemParameters.PrimaryScreenWidth;
            double windowHeight = SystemParameters.PrimaryScreenHeight;

            // This is the ratio of physical pixels to WPF units. At 150% scaling, a 1920 px wide
            // primary screen reports 1280, giving 1.5, so a working area starting at x=1920 gets
            // Left 1280.
            double factorWidth = screenWidth / windowWidth;
            double factorHeight = screenHeight / windowHeight;

            foreach (Screen screen in Screen.AllScreens)
            {
                MainWindow window = new MainWindow();

                window.Left = screen.WorkingArea.Left / factorWidth;
                window.Top = screen.WorkingArea.Top / factorHeight;
                window.Width = screen.WorkingArea.Width / factorWidth;
                window.Height = screen.WorkingArea.Height / factorHeight;
                window.IsPrimary = screen.Primary;

                window.Show();

                _windows.Add(window);

                if (window.IsPrimary)
                {
                    // Only the primary window hosts the app bar. Its constructor fires the
                    // position callback at once, and that call reaches only the windows already in
                    // _windows.
                    _appBar = new AppBar(window, AppBar_PositionChanged);
                }
            }
        }

        private void AppBar_PositionChanged(PositionChangedData positionChangedData)
        {
            foreach (MainWindow window in _windows)
            {
                window.Resize(positionChangedData);
            }
        }

        private void IpcClose()
        {
            _logger.Debug( "IpcClose" );

            // With no windows there is nothing to run a close sequence, so the application shuts
            // down directly.
            if (_windows.Count > 0)
            {
                foreach (MainWindow window in _windows)
                {
                    window.IpcClose();
                }
            }
            else
            {
                Shutdown();
            }
        }

        private void IpcRemoteAccessMode()
        {
            _logger.Debug( "IpcRemoteAccessMode" );

            if (_windows.Count > 0)
            {
                foreach (MainWindow window in _windows)
                {
                    window.IpcRemoteAccessMode();
                }
            }
        }

        public void Close()
        {
            foreach (MainWindow window in _windows)
            {             
                window.RaiseEvent(new RoutedEventArgs(CloseRequestedEvent));
            }
        }

        protected override void OnExit(ExitEventArgs e)
        {
            Dispose();
            base.OnExit(e);
        }

        #region IDisposable

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                _productUpdateListener.Dispose();
                
                _ipcClient?.Dispose();
                _appBar?.Dispose();
                _timer?.Dispose();
            }
        }

        #endregion
    }
}

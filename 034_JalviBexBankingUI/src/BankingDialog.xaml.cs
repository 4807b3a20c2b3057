/*
 * Drives the banner shown at the top of each window as a state machine held in _state. Each
 * Frame_* method acts only from one stable state: it moves to InProgress and raises a routed
 * event. The matching *_Completed handler then records the new stable state and may chain the next
 * step. A thread-pool timer schedules the automatic hide and minimize, marshalled back through the
 * dispatcher captured in the constructor. IPC calls start closing or remote access mode, and mouse
 * and button handlers let the user restore, expand, hide or end the banner.
 */
using System;
using System.Diagnostics;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using NLog;

using System.Timers;
using System.Windows.Threading;

using JalviBex.Api;

namespace JalviBex.BankingUI
{
    /**
     * Main UI control drawn over the whole window.
     */
    public partial class BankingDialog : UserControl, IDisposable
    {
        private static readonly Logger _logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Starting is the default until the slide-down completes. InProgress marks a running
        /// transition, during which Frame_Expand, Frame_Hide, Frame_Minimize and Frame_Restore do
        /// nothing.
        /// </summary>
        enum FrameState
        {
            Starting,
            Expanded,
            InProgress,
            Collapsed,
            Minimized,
            Closing
        }

        public static readonly RoutedEvent SlideDownEvent = EventManager.RegisterRoutedEvent("SlideDown", RoutingStrategy.Direct, typeof(EventHandler), typeof(BankingDialog));
        public static readonly RoutedEvent SlideUpEvent = EventManager.RegisterRoutedEvent("SlideUp", RoutingStrategy.Direct, typeof(EventHandler), typeof(BankingDialog));
        public static readonly RoutedEvent CollapseEvent = EventManager.RegisterRoutedEvent("Collapse", RoutingStrategy.Direct, typeof(EventHandler), typeof(BankingDialog));
        public static readonly RoutedEvent ChangeColorSuccessEvent = EventManager.RegisterRoutedEvent("ChangeColorSuccess", RoutingStrategy.Direct, typeof(EventHandler), typeof(BankingDialog));
        public static readonly RoutedEvent ChangeColorWarningEvent = EventManager.RegisterRoutedEvent("ChangeColorWarning", RoutingStrategy.Direct, typeof(EventHandler), typeof(BankingDialog));
        public static readonly RoutedEvent InitializeRemoteAccessModeEvent = EventManager.RegisterRoutedEvent("InitializeRemoteAccessMode", RoutingStrategy.Direct, typeof(EventHandler), typeof(BankingDialog));

        public static readonly RoutedEvent ExpandEvent = EventManager.RegisterRoutedEvent("Expand", RoutingStrategy.Direct, typeof(EventHandler), typeof(BankingDialog));
        public static readonly RoutedEvent MinimizeEvent = EventManager.RegisterRoutedEvent("Minimize", RoutingStrategy.Direct, typeof(EventHandler), typeof(BankingDialog));
        public static readonly RoutedEvent RestoreEvent = EventManager.RegisterRoutedEvent("Restore", RoutingStrategy.Direct, typeof(EventHandler), typeof(BankingDialog));

        /// <summary>
        /// Set when remote access mode arrives during a transition or while minimized, so the next
        /// Minimize_Completed and Restore_Completed keep going until the frame expands.
        /// Expand_Completed clears it.
        /// </summary>
        private bool _remoteAccessModeInit;

        private FrameState _state;

        private System.Timers.Timer _timer;

        /// <summary>
        /// Says whether the frame should drop back to minimized after a collapse or a restore.
        /// Frame_Restore clears it; leaving the control or requesting a minimize sets it again.
        /// </summary>
        private bool _minimize = true; 
        private Dispatcher _dispatcher;

        public BankingDialog()
        {
            InitializeComponent();

            DataContext = new BankingDialogViewModel();

            IsVisibleChanged += BankingDialog_IsVisibleChanged;

            // The constructing thread is the UI thread, so this dispatcher runs the timer
            // callbacks that arrive on thread-pool threads.
            _dispatcher = Dispatcher.FromThread( System.Threading.Thread.CurrentThread );
            // Disposing at dispatcher shutdown stops the timer so it cannot invoke onto a
            // dispatcher that is shutting down.
            _dispatcher.ShutdownStarted += Dispatcher_ShutdownStarted;
        }

        private void Dispatcher_ShutdownStarted(object sender, EventArgs e)
        {
            Dispose();
        }

        private void BankingDialog_IsVisibleChanged( object sender, DependencyPropertyChangedEventArgs e)
        {
            // Dialog is opened when it is visible
            if ((bool) e.NewValue)
            {
                RaiseEvent(new RoutedEventArgs(SlideDownEvent));
            }
        }

        #region Startup

        /// <summary>
        /// Remote access mode takes priority. Otherwise the first three expansions, counted in the
        /// shared ExpandCount, stay open for 10 seconds before hiding, and later ones wait 3
        /// seconds and then minimize. With ExpandCount at 2, the frame expands and the count
        /// becomes 3, so the next dialog only minimizes.
        /// </summary>
        private void SlideDown_Completed( object sender, EventArgs e )
        {
            _state = FrameState.Collapsed;

            int expandCount = BankingDialogViewModel.ExpandCount;
            bool remoteAccessMode = ((BankingDialogViewModel) DataContext).RemoteAccessMode;

            if ( remoteAccessMode )
            {
                RaiseEvent(new RoutedEventArgs(InitializeRemoteAccessModeEvent));
                return;
            }

            if ( expandCount < 3 )
            {
                _logger.Debug( $"Expanding frame" );
                Timer_Start( 10000 );

                BankingDialogViewModel.ExpandCount = expandCount + 1;

                Frame_Expand();
            }
            else
            {
                Timer_Start( 3000 );
            }
        }

        #endregion

        #region Timer

        private void Timer_Start( int interval )
        {
            // Timer_Elapsed stops and disposes this timer on its first tick, so each start
            // schedules a single action.
            _timer = new System.Timers.Timer( interval );
            _timer.Elapsed += Timer_Elapsed;
            _timer.Enabled = true;

            _logger.Debug( $"Timer started ({interval} ms)" );
        }

        private void Timer_Stop()
        {
            if ( _timer != null )
            {
                _timer.Dispose();
                _timer = null;

                _logger.Debug( "Timer stopped" );
            }
        }

        /// <summary>
        /// Runs on a thread-pool thread. Any state other than Expanded or Collapsed, such as a
        /// transition in progress, makes the tick do nothing.
        /// </summary>
        private void Timer_Elapsed( object sender, ElapsedEventArgs e )
        {
            Timer_Stop();

            _logger.Debug( $"Timer elapsed, state={_state}" );

            if ( _state == FrameState.Expanded )
            {
                _dispatcher.Invoke( Frame_Hide );
            }
            else
            {
                if ( _state == FrameState.Collapsed )
                {
                    _dispatcher.Invoke( Frame_Minimize );
                }
            }
        }

        #endregion

        #region Shutdown

        private void SlideUp_Completed( object sender, EventArgs e )
        {
            // SlideUpEvent is sent after frame transition is completed because the form is borderless.
            // The slide up that is started when the button is clicked would look weird so it cannot be
            // used.
            Visibility = Visibility.Hidden;
            ( (App)( System.Windows.Application.Current ) ).Close();
        }

        public void IpcClose()
        {
            Frame_Close();
        }

        #endregion

        #region Remote Access Mode

        public void IpcRemoteAccessMode()
        {
            ((BankingDialogViewModel) DataContext).RemoteAccessMode = true;
            
            // Before the slide-down completes, the event is held back; SlideDown_Completed reads
            // the flag and raises it then.
            if ( _state != FrameState.Starting )
            {
                RaiseEvent(new RoutedEventArgs(InitializeRemoteAccessModeEvent));
            }
        }

        /// <summary>
        /// Cancels any pending hide or minimize, then steers toward expanded. If a transition is
        /// running or the frame is minimized, the flag is set so the completion chain ends in an
        /// expand (Minimized → Restore → Restore_Completed → Frame_Expand). A collapsed frame
        /// expands directly.
        /// </summary>
        private void InitializeRemoteAccessMode_Completed( object sender, EventArgs e )
        {
            Timer_Stop();

            if ( _state == FrameState.InProgress )
            {
                _remoteAccessModeInit = true;
            }

            if ( _state == FrameState.Minimized )
            {
                _remoteAccessModeInit = true;
                Frame_Restore();
            }
            // State should never be expanded at this point as InitRemoteAccessMode_Completed
            // is sent when frame is minimized or collapsed.
            else if ( _state == FrameState.Collapsed )
            {
                // Make sure that user got the message.
                Frame_Expand();
            }
        }

        #endregion

        #region Frame state

        #region Private

        /// <summary>
        /// Acts only from Collapsed; Expand_Completed later sets Expanded.
        /// </summary>
        private void Frame_Expand()
        {
            if ( _state == FrameState.Collapsed )
            {
                _state = FrameState.InProgress;
                RaiseEvent( new RoutedEventArgs( ExpandEvent ) );
            }
        }

        private void Frame_Hide()
        {
            _logger.Debug($"Frame_Hide, state={_state}");

            if ( _state == FrameState.Expanded )
            {
                _state = FrameState.InProgress;
                RaiseEvent(new RoutedEventArgs(CollapseEvent));

                // The collapsed frame takes the warning color in remote access mode and the
                // success color otherwise.
                if (((BankingDialogViewModel) DataContext).RemoteAccessMode)
                {
                    RaiseEvent(new RoutedEventArgs(ChangeColorWarningEvent));
                }
                else
                {
                    RaiseEvent(new RoutedEventArgs(ChangeColorSuccessEvent));
                }
            }
        }

        private void Frame_Minimize()
        {
            _logger.Debug( $"Frame_Minimize, state={_state}" );

            // This is set even when the state check below fails, so a minimize requested
            // mid-restore is carried out by Restore_Completed once the restore ends.
            _minimize = true;
            
            if ( _state == FrameState.Collapsed )
            {
                _state = FrameState.InProgress;
                RaiseEvent(new RoutedEventArgs(MinimizeEvent));
            }
        }

        private void Frame_Restore()
        {
            _minimize = false;
            
            if ( _state == FrameState.Minimized )
            {
                _state = FrameState.InProgress;
                RaiseEvent(new RoutedEventArgs(RestoreEvent));
            }
        }

        /// <summary>
        /// Closing is set in every state. From Expanded, the collapse runs first and
        /// Collapse_Completed then starts the slide-up. From any other state, Collapse_Completed is
        /// called directly and the slide-up starts at once.
        /// </summary>
        private void Frame_Close()
        {
            // If expanded, first collapse the frame
            if ( _state == FrameState.Expanded )
            {
                _state = FrameState.Closing;
                RaiseEvent(new RoutedEventArgs(CollapseEvent));
                RaiseEvent(new RoutedEventArgs(ChangeColorSuccessEvent));
            }
            else
            {
                _state = FrameState.Closing;
                Collapse_Completed( this, EventArgs.Empty );
            }
        }

        #endregion

        #region Events

        /// <summary>
        /// Also the shared end point of closing: in Closing it raises SlideUp, whose completion
        /// hides the control and asks App to close every window. Otherwise, if _minimize is set, a
        /// 200 ms timer re-minimizes the frame.
        /// </summary>
        private void Collapse_Completed( object sender, EventArgs e )
        {
            if ( _state == FrameState.Closing )
            {
                RaiseEvent(new RoutedEventArgs(SlideUpEvent));
            }
            else
            {
                _state = FrameState.Collapsed;

                // After collapsing we want to re-minimize the frame
                if (_minimize)
                {
                    Timer_Start( 200 );
                }
            }
        }

        private void Expand_Completed( object sender, EventArgs e )
        {
            _remoteAccessModeInit = false;
            _state = FrameState.Expanded;
        }

        /// <summary>
        /// If remote access mode arrived during the minimize, the frame is restored again at once.
        /// </summary>
        private void Minimize_Completed( object sender, EventArgs e )
        {
            _state = FrameState.Minimized;

            if ( _remoteAccessModeInit )
            {
                Frame_Restore();
            }
        }

        /// <summary>
        /// With the remote access flag set, the chain continues to an expand. Otherwise the frame
        /// re-minimizes if a minimize was requested during the restore, for example when the
        /// pointer left the check mark before the restore finished.
        /// </summary>
        private void Restore_Completed( object sender, EventArgs e )
        {
            _state = FrameState.Collapsed;

            if ( _remoteAccessModeInit )
            {
                Frame_Expand();
            }
            else if ( _minimize )
            {
                Frame_Minimize();
            }
        }

        #endregion

        #region Mouse events

        /// <summary>
        /// Hovering the check mark restores, leaving it minimizes and clicking it expands. Each
        /// call does nothing unless the frame is in that method's starting state.
        /// </summary>
        private void Frame_CheckMark_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            Frame_Restore();
        }

        private void Frame_CheckMark_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            Frame_Minimize();
        }

        private void Frame_CheckMark_MouseDown(object sender, System.Windows.Input.MouseEventArgs e)
        {
            Frame_Expand();
        }

        /// <summary>
        /// Cancels any pending hide or minimize while the pointer is over the control. Leaving does
        /// not restart the timer; it only sets _minimize.
        /// </summary>
        protected override void OnMouseEnter( MouseEventArgs e )
        {
            _logger.Debug( "OnMouseEnter, stopping timer" );
            Timer_Stop();
        }

        protected override void OnMouseLeave( MouseEventArgs e )
        {
            _logger.Debug( "OnMouseLeave" );

            _minimize = true;
        }

        #endregion

        #region Button events

        private void Button_End_Click( object sender, RoutedEventArgs e )
        {
            Frame_Close();
        }

        private void Button_Hide_Click( object sender, RoutedEventArgs e )
        {
            Frame_Hide();
        }

        #endregion
        
        private void HelpExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            // Uses the first merged dictionary whose exact runtime type is Latebound.Resources, so
            // subclasses do not match. If no dictionary matches, nothing happens.
            foreach (ResourceDictionary resourceDictionary in Application.Current.Resources.MergedDictionaries)
            {
                if (resourceDictionary.GetType() == typeof(Latebound.Resources))
                {
                    (resourceDictionary as Latebound.Resources)?.Manager?.ShowHelp("IDHELP_RAT_PROTECTION");
                    return;
                }
            }
        }

        #region IDisposable

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Only the timer is released, whatever the value of disposing.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            Timer_Stop();
        }

        #endregion

        #endregion
        /// <summary>
        /// Static, so the view event is sent at most once per process across all dialogs, not once
        /// per dialog.
        /// </summary>
        private static bool _remoteBlockViewEventSent  = false;
        
        private void Grid_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Only a Grid sender that becomes visible counts. The flag is set after the call
            // returns, so if the call throws, the flag stays false.
            if (!_remoteBlockViewEventSent && sender is Grid && e.NewValue is bool isVisible && isVisible)
            {
                using (DatapipelineApi dataPipeline = new DatapipelineApi())
                {
                    dataPipeline.UserInteractionView("remote_access_blocked_view", null, null, dataPipeline.IGNORE_CONSENT);
                    _remoteBlockViewEventSent = true;
                }
            }
        }
    }
}

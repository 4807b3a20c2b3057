/*
 * Registers the primary window as a shell app bar and reports the taskbar's edge and state flags
 * to a callback. The constructor registers a callback window message, sends ABM_NEW, hooks the
 * window's message loop, reads the initial state and edge, and invokes the callback once. After
 * that, WndProc re-reads the state or the edge whenever the shell sends a state-change or
 * position-change notification on that message, and invokes the callback again. Dispose sends
 * ABM_REMOVE for the same window handle.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;

using NLog;

using JalviBex.Api;

namespace JalviBex.BankingUI
{
    /**
     * Move event data as struct because we don't want to create new objects for them.
     */
    public struct PositionChangedData : IEquatable<PositionChangedData>
    {
        /// <summary>
        /// AppBar fills these fields: the edge from ABM_GETTASKBARPOS and the state flags from
        /// ABM_GETSTATE.
        /// </summary>
        private uint _edge;
        private uint _state;

        public uint Edge
        {
            get { return _edge; }
            set { _edge = value; }
        }
        
        public uint State
        {
            get { return _state; }
            set { _state = value; }
        }

        public PositionChangedData( uint edge, uint state )
        {
            _edge = edge;
            _state = state;
        }

        public override bool Equals( object obj )
        {
            if (!(obj is PositionChangedData))
            {
                return false;
            }
            
            return Equals((PositionChangedData) obj);
        }

        public override int GetHashCode()
        {
            // Swapped values collide: edge 3 with state 1 and edge 1 with state 3 both hash to 2.
            return (int) ( Edge ^ State );
        }

        public static bool operator ==(PositionChangedData left, PositionChangedData right)
        {
            return left.Equals(right);
        }

        public static bool operator !=(PositionChangedData left, PositionChangedData right)
        {
            return !(left == right);
        }
        
        /// <summary>
        /// Compares both fields by value; == and != forward here.
        /// </summary>
        public bool Equals(PositionChangedData other)
        {
            if ( State != other.State )
            {
                return false;
            }
            
            return Edge == other.Edge;
        }
    }

    /**
     * App bar support for automatically resizing the window based on client's
     * taskbar position. Event is sent when the taskbar is resized.
     */
    public class AppBar : IDisposable
    {
        private static readonly Logger _logger = LogManager.GetCurrentClassLogger();

        public delegate void ChangePosition( PositionChangedData data );

        /// <summary>
        /// The constructor adds the caller's handler. It is invoked once during construction and
        /// again on each handled notification.
        /// </summary>
        private ChangePosition PositionChanged;

        private uint _edge;
        private uint _state;
        private uint _callbackId;
        private Window _window;

        public AppBar(Window window, ChangePosition positionChanged)
        {
            _window = window;

            PositionChanged += positionChanged;

            NativeMethods.APPBARDATA abd = new NativeMethods.APPBARDATA();

            abd.cbSize = Marshal.SizeOf(abd);
            // WindowInteropHelper only has a handle once the window exists, which is why App
            // creates the AppBar right after Show.
            abd.hWnd = new WindowInteropHelper(window).Handle;

            // The registered id is unique system-wide for this string, which lets WndProc tell the
            // shell's notifications apart from other messages. If it is zero, the window is not
            // registered as an app bar and no hook is added, but the initial state and edge are
            // still read.
            _callbackId = NativeMethods.RegisterWindowMessage("AppBarMessage");

            if (_callbackId == 0)
            {
                int error = Marshal.GetLastWin32Error();
                _logger.Warn($"Failed to register window message: {error}");
            }
            else
            {
                abd.uCallbackMessage = _callbackId;

                // A zero result means the shell refused the registration, and no hook is attached.
                IntPtr hresult = NativeMethods.SHAppBarMessage(NativeMethods.ABM_NEW, ref abd);

                if (hresult != IntPtr.Zero)
                {
                    HwndSource source = HwndSource.FromHwnd(abd.hWnd);
                    source.AddHook(new HwndSourceHook(WndProc));
                }
                else
                {
                    _logger.Warn("Failed to send app bar message");
                }
            }
            
            #region Get the initial Taskbar State

            abd = new NativeMethods.APPBARDATA();

            abd.cbSize = Marshal.SizeOf(abd);
            // The result of ABM_GETSTATE is the flag word itself, not a success code.
            _state = (uint) NativeMethods.SHAppBarMessage(NativeMethods.ABM_GETSTATE, ref abd);

            #endregion

            #region Get the initial Taskbar location, default to 0

            abd = new NativeMethods.APPBARDATA();

            abd.cbSize = Marshal.SizeOf(abd);
            int lresult = (int) NativeMethods.SHAppBarMessage(NativeMethods.ABM_GETTASKBARPOS, ref abd);

            // ABM_GETTASKBARPOS returns 1 on success; on any other result _edge keeps its previous
            // value, initially 0.
            if ( lresult == 1 )
            {
                _edge = abd.uEdge;
            }

            #endregion

            PositionChanged?.Invoke(new PositionChangedData(_edge, _state));
            _logger.Debug( $"App bar edge: {_edge}, state: {_state}" );
        }

        public IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            // Only the registered callback message is handled; every other message passes through
            // with handled left false.
            if (msg == _callbackId)
            {
                // Each notification re-reads only the field it affects and reports it together
                // with the last known value of the other field.
                if (wParam.ToInt32() == NativeMethods.ABN_STATECHANGE)
                {
                    #region Update state if appbar state changed

                    NativeMethods.APPBARDATA abd2 = new NativeMethods.APPBARDATA();

                    abd2.cbSize = Marshal.SizeOf(abd2);
                    _state = (uint) NativeMethods.SHAppBarMessage(NativeMethods.ABM_GETSTATE, ref abd2);

                    #endregion

                    PositionChanged?.Invoke(new PositionChangedData(_edge, _state));
                    handled = true;
                }

                if (wParam.ToInt32() == NativeMethods.ABN_POSCHANGED)
                {
                    #region Update edge if appbar position changed

                    NativeMethods.APPBARDATA abd2 = new NativeMethods.APPBARDATA();

                    abd2.cbSize = Marshal.SizeOf(abd2);
                    int i = (int) NativeMethods.SHAppBarMessage(NativeMethods.ABM_GETTASKBARPOS, ref abd2);

                    if ( i == 1 )
                    {
                        _edge = abd2.uEdge;
                    }

                    #endregion

                    PositionChanged?.Invoke(new PositionChangedData(_edge, _state));
                    handled = true;
                }

                _logger.Debug( $"App bar edge: {_edge}, state: {_state}" );
            }

            return IntPtr.Zero;
        }

        #region IDisposable

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Runs whatever the value of disposing, unregistering the window handle from the app bar
        /// list.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            NativeMethods.APPBARDATA abd = new NativeMethods.APPBARDATA();

            abd.cbSize = Marshal.SizeOf(abd);
            abd.hWnd = new WindowInteropHelper(_window).Handle;
            NativeMethods.SHAppBarMessage(NativeMethods.ABM_REMOVE, ref abd);
        }

        #endregion
    }
}

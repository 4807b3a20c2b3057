/*
 * Gives WPF windows two Win32 helpers: forcing a window to the foreground, and receiving
 * WM_COPYDATA strings addressed by a numeric id. AddWindowMessageCopyDataHook stores the id in the
 * window's GWL_USERDATA slot, where WindowMessages.FindWindowById looks for it. It also installs a
 * message hook that decodes the payload as ASCII and hands it to the callback. The returned
 * WindowMessageHook removes the hook on Dispose or when the window starts closing.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows;
using System.Windows.Interop;
using NLog;

namespace JalviBex.Tools
{
    public static class WindowExtensions
    {
        private static Logger _logger = LogManager.GetCurrentClassLogger();

        public static void BringToForeground(this Window window)
        {
            var wndId = (new WindowInteropHelper(window)).Handle;
            var thisWndThread = NativeMethods.GetCurrentThreadId();

            var hwnd = NativeMethods.GetForegroundWindow();
            // Thread of whichever window is currently in the foreground; this thread's input is
            // attached to it below.
            var dwThread = NativeMethods.GetWindowThreadProcessId(hwnd, IntPtr.Zero);

            // Used only to log the foreground process id; if the thread cannot be opened, the log
            // is skipped and nothing else changes.
            var hThread = NativeMethods.OpenThread(/*THREAD_QUERY_LIMITED_INFORMATION*/0x0800, false, dwThread);
            if (hThread != IntPtr.Zero)
            {
                var pid = NativeMethods.GetProcessIdOfThread(hThread);

                _logger.Debug($"BringToForeground, foreground process id={pid}");

                NativeMethods.CloseHandle(hThread);
            }

            var isIconic = NativeMethods.IsIconic(wndId);
            if (isIconic)
            {
                // A minimized window is restored before the z-order and foreground calls.
                NativeMethods.SendMessage(wndId, /*WM_SYSCOMMAND*/0x0112, new IntPtr(/*SC_RESTORE*/61728), IntPtr.Zero);
            }

            // Attaching this thread's input to the foreground thread's input lets the foreground
            // change below take effect; a failure is only logged and the remaining steps still
            // run.
            if (!NativeMethods.AttachThreadInput(thisWndThread, dwThread, true))
            {
                _logger.Debug($"BringToForeground, AttachThreadInput (step 1) failed, error={NativeMethods.GetLastError()}");
            }

            // Setting and then clearing TOPMOST raises the window to the top of the z-order
            // without leaving it topmost.
            NativeMethods.SetWindowPos(wndId, new IntPtr(NativeMethods.SpecialWindowHandles.HWND_TOPMOST), 0, 0, 0, 0,
                NativeMethods.SetWindowPosFlags.SWP_NOMOVE | NativeMethods.SetWindowPosFlags.SWP_NOSIZE); // sometimes SetForegroundWindow is not enough
            NativeMethods.SetWindowPos(wndId, new IntPtr(NativeMethods.SpecialWindowHandles.HWND_NOTOPMOST), 0, 0, 0, 0,
                NativeMethods.SetWindowPosFlags.SWP_NOMOVE | NativeMethods.SetWindowPosFlags.SWP_NOSIZE);
            NativeMethods.SetForegroundWindow(wndId);

            // Detaching after the foreground change gives the two threads separate input state
            // again.
            if (!NativeMethods.AttachThreadInput(thisWndThread, dwThread, false))
            {
                _logger.Debug($"BringToForeground, AttachThreadInput (step 2) failed, error={NativeMethods.GetLastError()}");
            }

            NativeMethods.SetFocus(wndId);

            NativeMethods.SetActiveWindow(wndId);
        }

        /// <summary>
        /// Returns null when the window has no HwndSource yet, as before its handle exists, or when
        /// GWL_USERDATA cannot be written. Otherwise the hook stays active until the returned
        /// object is disposed or the window closes.
        /// </summary>
        public static IDisposable AddWindowMessageCopyDataHook(this Window window, uint id, Action<string> callback)
        {
            IntPtr hwndSourceHook(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
            {
                // Other messages return zero and stay unhandled for later hooks.
                if (msg == /*WM_COPYDATA*/74)
                {
                    _logger.Debug("WM_COPYDATA message received");
                    var data = string.Empty;

                    try
                    {
                        var copyData = (NativeMethods.CopyDataStruct) Marshal.PtrToStructure(lParam, typeof(NativeMethods.CopyDataStruct));
                        var bytes = new byte[copyData.cbData];
                        Marshal.Copy(copyData.lpData, bytes, 0, copyData.cbData);
                        // ASCII decoding matches the ANSI buffer that WindowMessages.SendCopyData
                        // sends; if reading fails, the callback still receives an empty string.
                        data = Encoding.ASCII.GetString(bytes);
                    }
                    catch (Exception ex)
                    {
                        _logger.Warn(ex, "Invalid WM_COPYDATA content");
                    }

                    // Returning 1 with handled set reports the message as processed; with no
                    // callback, the message is passed on.
                    if (callback != null)
                    {
                        callback(data);

                        handled = true;
                        return new IntPtr(1);
                    }
                }

                return IntPtr.Zero;
            }

            var hwndSourceHookCb = new HwndSourceHook(hwndSourceHook);

            var source = PresentationSource.FromVisual(window) as HwndSource;
            if (source != null)
            {
                // SetWindowLong returns 0 both on failure and when the previous value was 0, so
                // the last error is cleared first and checked afterwards to tell the two apart.
                NativeMethods.SetLastError(0);
                NativeMethods.SetWindowLong(source.Handle, /*GWL_USERDATA*/(-21), id);
                var error = Marshal.GetLastWin32Error();
                if (error != 0)
                {
                    _logger.Error($"Failed to set attribute GWL_USERDATA: {error}");
                }
                else
                {
                    source.AddHook(hwndSourceHookCb);
                    return new WindowMessageHook(window, hwndSourceHookCb);
                }
            }
            else
            {
                _logger.Error($"Failed to get HwndSource from Window {window}");
            }
            return null;
        }

        /// <summary>
        /// Owns one installed hook; the window's Closing event disposes it, so the hook does not
        /// outlive the window.
        /// </summary>
        private class WindowMessageHook : IDisposable
        {
            private static readonly Logger _logger = LogManager.GetCurrentClassLogger();
            private readonly Window _window;
            private HwndSourceHook _hwndSourceHook;

            public WindowMessageHook(Window window, HwndSourceHook hwndSourceHook)
            {
                _window = window;
                _hwndSourceHook = hwndSourceHook;

                _window.Closing += Window_Closing;
            }

            private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
            {
                Dispose();
            }

            public void Dispose()
            {
                Dispose(true);
                GC.SuppressFinalize(this);
            }

            protected virtual void Dispose(bool disposing)
            {
                // The field is nulled after the first removal, so later calls do nothing; if the
                // window has no HwndSource, the field stays set and a later call tries again.
                if (_hwndSourceHook != null)
                {
                    if (PresentationSource.FromVisual(_window) is HwndSource source)
                    {
                        source.RemoveHook(_hwndSourceHook);
                        _hwndSourceHook = null;
                        _logger.Debug("Hook removed");
                    }
                }
            }
        }
    }
}

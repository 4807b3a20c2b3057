/*
 * Declares the Win32 user32 and kernel32 functions, constants and the COPYDATASTRUCT layout needed
 * to pass data between windows with WM_COPYDATA and to enumerate, focus and bring windows to the
 * foreground.
 */
using System;
using System.Runtime.InteropServices;

namespace JalviBex.Settings.UI
{
    internal class NativeMethods
    {
        /// <summary>
        /// The standard Win32 message number for WM_COPYDATA, and below it the GetWindowLong index
        /// for a window's user data.
        /// </summary>
        public const Int32 WM_COPYDATA = 0x4A;
        public const Int32 GWL_USERDATA = (-21);

        /// <summary>
        /// Returning false from the callback stops EnumWindows early.
        /// </summary>
        public delegate bool EnumWindowsProc(IntPtr hWnd, IntPtr lParam);

        [DllImport("user32.dll", CharSet = CharSet.Ansi)]
        public static extern IntPtr SendMessage(IntPtr hWnd, Int32 msg, IntPtr wParam, IntPtr lParam);
        [DllImport("user32.dll")]
        public static extern bool EnumWindows(EnumWindowsProc enumProc, IntPtr lParam);
        [DllImport("user32.dll")]
        public static extern uint SetWindowLong(IntPtr hWnd, Int32 nIndex, uint dwNewLong);
        [DllImport("user32.dll")]
        public static extern uint GetWindowLong(IntPtr hWnd, Int32 nIndex);
        [DllImport("user32.dll")]
        public static extern bool SetForegroundWindow(IntPtr hWnd);
        [DllImport("user32.dll")]
        public static extern IntPtr GetForegroundWindow();
        [DllImport("kernel32.dll")]
        public static extern uint GetCurrentThreadId();
        [DllImport("user32.dll")]
        public static extern uint GetWindowThreadProcessId(IntPtr hWnd, IntPtr ProcessId);
        [DllImport("user32.dll")]
        public static extern bool AttachThreadInput(uint idAttach, uint idAttachTo, bool fAttach);
        [DllImport("user32.dll")]
        public static extern IntPtr SetFocus(IntPtr hWnd);
        
        /// <summary>
        /// Sequential layout keeps the fields in native COPYDATASTRUCT order: a caller-defined tag,
        /// the byte count, then the data pointer.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct CopyDataStruct : IDisposable
        {
            public IntPtr dwData;
            public Int32 cbData;
            public IntPtr lpData;
            
            public void Dispose()
            {
                // lpData must come from Marshal.AllocHGlobal, since it is released with
                // FreeHGlobal; a zero pointer is skipped.
                if (lpData != IntPtr.Zero)
                {
                    Marshal.FreeHGlobal(lpData);
                }

                GC.SuppressFinalize(this);
            }
        }
    }
}

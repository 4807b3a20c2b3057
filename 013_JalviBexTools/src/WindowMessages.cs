/*
 * Sends a string to every top-level window tagged with a given id, as the sending side of
 * WindowExtensions.AddWindowMessageCopyDataHook. FindWindowById enumerates top-level windows and
 * keeps those whose GWL_USERDATA equals the id. SendCopyData then copies the string into unmanaged
 * ANSI memory, wraps it in a copy-data structure and sends WM_COPYDATA to each handle in turn.
 */
using System;
using System.Collections.Generic;
using NLog;

namespace JalviBex.Tools
{
    public static class WindowMessages
    {
        private static Logger _logger = LogManager.GetCurrentClassLogger();

        public static void SendCopyData(uint id, string data)
        {
            if (data == null)
            {
                throw new ArgumentNullException(nameof(data));
            }

            _logger.Info("Sending WM_COPYDATA window message");

            var windows = FindWindowById(id);
            foreach (var handle in windows)
            {
                // A new structure and ANSI buffer are built for each window, and copyData.Dispose
                // runs in the outer finally even when sending fails.
                var copyData = new NativeMethods.CopyDataStruct
                {
                    dwData = IntPtr.Zero,
                    cbData = data.Length,
                    lpData = System.Runtime.InteropServices.Marshal.StringToHGlobalAnsi(data) // will be marshaled by .Net as ANSI string
                };

                try
                {
                    var copyDataBuf = System.Runtime.InteropServices.Marshal.AllocCoTaskMem(System.Runtime.InteropServices.Marshal.SizeOf(copyData));
                    try
                    {
                        System.Runtime.InteropServices.Marshal.StructureToPtr(copyData, copyDataBuf, false);

                        IntPtr result;
                        // SMTO_ABORTIFHUNG with a 1000 ms timeout keeps a hung receiver from
                        // blocking the loop; a failed send is logged and the next window is tried.
                        var success = NativeMethods.SendMessageTimeout(handle, /*WM_COPYDATA*/74, IntPtr.Zero, copyDataBuf, NativeMethods.SendMessageTimeoutFlags.SMTO_ABORTIFHUNG, 1000, out result);
                        if (success == IntPtr.Zero)
                        {
                            _logger.Error($"Failed to send window message to handle {handle}: {System.Runtime.InteropServices.Marshal.GetLastWin32Error()}");
                            continue;
                        }

                        _logger.Debug($"WM_COPYDATA result for handle {handle}: {result}");
                    }
                    finally
                    {
                        if(copyDataBuf != IntPtr.Zero) System.Runtime.InteropServices.Marshal.FreeCoTaskMem(copyDataBuf);
                    }
                }
                finally
                {
                    copyData.Dispose();
                }
            }
        }

        private static List<IntPtr> FindWindowById(uint id)
        {
            var foundWindows = new List<IntPtr>();

            // The callback always returns true, so enumeration covers every top-level window and
            // collects all matches, not only the first.
            NativeMethods.EnumWindows((hWnd, lParam) =>
            {
                var val = NativeMethods.GetWindowLong(hWnd, /*GWL_USERDATA*/(-21));
                if (val == id)
                {
                    foundWindows.Add(hWnd);
                }
                return true;
            }, IntPtr.Zero);
            
            return foundWindows;
        }
    }
}

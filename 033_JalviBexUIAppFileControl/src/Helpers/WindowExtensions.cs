using System;
using System.Windows;
using System.Windows.Interop;

namespace JalviBex.UI.AppFileControl.Helpers
{
    internal static class WindowExtensions
    {
        public static IntPtr GetHandle(this Window window)
        {
            return new WindowInteropHelper(window).Handle;
        }
    }
}

using System;
using System.Runtime.InteropServices;

namespace JalviBex.Styles
{
    internal static class NativeMethods
    {
        /// <summary>
        /// Returns an HRESULT. size is the byte count of value, 4 for an int.
        /// </summary>
        [DllImport("dwmapi.dll")]
        internal static extern int DwmSetWindowAttribute(IntPtr hwnd, int attribute, ref int value, int size);
    }
}

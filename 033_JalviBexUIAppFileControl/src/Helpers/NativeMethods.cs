using System;
using System.Runtime.InteropServices;

namespace JalviBex.UI.AppFileControl.Helpers
{
    internal static class NativeMethods
    {
        [DllImport("user32.dll")]
        public static extern IntPtr GetForegroundWindow();

        [DllImport("user32.dll")]
        public static extern uint GetWindowThreadProcessId(IntPtr hWnd, IntPtr processId);

        [DllImport("user32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool AttachThreadInput(uint idAttach, uint idAttachTo, [MarshalAs(UnmanagedType.Bool)] bool fAttach);

        [DllImport("user32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool SetForegroundWindow(IntPtr hWnd);

        [DllImport("user32.dll")]
        public static extern IntPtr SetFocus(IntPtr hWnd);

        [DllImport("user32.dll", SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool DestroyIcon(IntPtr hIcon);

        [DllImport("kernel32.dll")]
        public static extern uint GetCurrentThreadId();

        [DllImport("shell32.dll")]
        public static extern int SHGetStockIconInfo(StockIconId siid, StockIconOptions uFlags, ref StockIconInfo psii);

        [DllImport("mpr.dll", CharSet = CharSet.Unicode)]
        public static extern int WNetGetUniversalName(string lpLocalPath, int dwInfoLevel, IntPtr lpBuffer, ref int lpBufferSize);

        public enum StockIconId
        {
            DocumentNotAssociated = 0,
            Folder = 3,
            DriveFixed = 8
        }

        [Flags]
        public enum StockIconOptions : uint
        {
            None = 0,
            Small = 0x1,
            Handle = 0x100,
            Selected = 0x10000
        }

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        public struct StockIconInfo
        {
            public uint StuctureSize;
            public IntPtr Handle;
            public int ImageIndex;
            public int Identifier;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
            public string Path;
        }
    }
}

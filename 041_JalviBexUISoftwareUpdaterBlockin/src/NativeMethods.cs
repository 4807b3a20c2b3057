using System;
using System.Runtime.InteropServices;

namespace JalviBex.UI.SoftwareUpdater.BlockingProcesses {
  /// <summary>
  /// shell32 and user32 declarations used by Helpers (file icons) and WindowHelper (window titles).
  /// </summary>
  internal static class NativeMethods {
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    public struct SHFILEINFO {
      public IntPtr hIcon;
      public int iIcon;
      public uint dwAttributes;
      /// <summary>
      /// These fixed widths set the marshalled struct size: 260 and 80 UTF-16 characters are stored
      /// inline, matching the native layout.
      /// </summary>
      [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
      public string szDisplayName;
      [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 80)]
      public string szTypeName;

      /// <summary>
      /// C# structs here cannot have a parameterless constructor, so the dummy parameter exists
      /// only to start the strings as empty instead of null.
      /// </summary>
      public SHFILEINFO(bool _) {
        hIcon = IntPtr.Zero;
        iIcon = 0;
        dwAttributes = 0;
        szDisplayName = "";
        szTypeName = "";
      }
    }

    [Flags]
    public enum SHGFI : uint {
      /// <summary>
      /// LargeIcon is zero, so a large icon is what you get whenever SmallIcon is not set.
      /// </summary>
      LargeIcon = 0x0,
      SmallIcon = 0x1,
      UseFileAttributes = 0x10,
      Icon = 0x100,
      ExeType = 0x2000,
      SysIconIndex = 0x4000
    }

    public enum GetWindowType : uint {
      GW_OWNER = 4
    }

    public delegate bool EnumWindowsCallback(IntPtr hWnd, IntPtr lParam);

    [DllImport("shell32.dll", EntryPoint = "SHGetFileInfoW", CharSet = CharSet.Unicode)]
    public static extern int SHGetFileInfo(string pszPath, uint dwFileAttributes, out SHFILEINFO psfi, uint cbFileInfo, SHGFI uFlags);

    /// <summary>
    /// An icon handle returned in hIcon belongs to the caller and must be released with this call.
    /// </summary>
    [DllImport("user32.dll", SetLastError = true)]
    [return: MarshalAs(UnmanagedType.Bool)]
    public static extern bool DestroyIcon(IntPtr hIcon);

    [DllImport("user32.dll", SetLastError = true)]
    public static extern IntPtr GetWindow(IntPtr hWnd, GetWindowType uCmd);

    [DllImport("user32.dll")]
    [return: MarshalAs(UnmanagedType.Bool)]
    public static extern bool IsWindowVisible(IntPtr hWnd);

    [DllImport("user32.dll", SetLastError = true)]
    public static extern uint GetWindowThreadProcessId(IntPtr hWnd, out uint lpdwProcessId);

    [DllImport("user32.dll")]
    [return: MarshalAs(UnmanagedType.Bool)]
    public static extern bool EnumWindows(EnumWindowsCallback lpEnumFunc, IntPtr lParam);

    [DllImport("user32.dll", EntryPoint = "GetWindowTextLengthW", SetLastError = true)]
    public static extern int GetWindowTextLength(IntPtr hWnd);

    /// <summary>
    /// The caller allocates the buffer for nMaxCount UTF-16 characters, and that count includes the
    /// terminator.
    /// </summary>
    [DllImport("user32.dll", EntryPoint = "GetWindowTextW", SetLastError = true)]
    public static extern int GetWindowText(IntPtr hWnd, IntPtr lpString, int nMaxCount);
  }
}

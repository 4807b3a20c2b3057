/*
 * Supplies the shell icon shown beside each blocking process, plus a shortcut to the administrator
 * check.
 */
using JalviBex.Tools;
using Microsoft.Win32.SafeHandles;
using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace JalviBex.UI.SoftwareUpdater.BlockingProcesses {
  internal static class Helpers {
    public static bool IsAdministrator => GroupMembership.IsAdministrator();
    public static ImageSource GetIcon(string filename, bool useSmallIcon) {
      var info = new NativeMethods.SHFILEINFO(true);
      int cbFileInfo = Marshal.SizeOf<NativeMethods.SHFILEINFO>(info);
      // UseFileAttributes makes the shell pick the icon from the file name rather than opening the
      // file; only the size flag differs between the two cases.
      NativeMethods.SHGFI flags = useSmallIcon ? (NativeMethods.SHGFI.Icon | NativeMethods.SHGFI.UseFileAttributes | NativeMethods.SHGFI.SmallIcon) : (NativeMethods.SHGFI.Icon | NativeMethods.SHGFI.UseFileAttributes | NativeMethods.SHGFI.LargeIcon);
      int success = NativeMethods.SHGetFileInfo(filename, 256, out info, (uint)cbFileInfo, flags);

      if((flags & (NativeMethods.SHGFI.ExeType | NativeMethods.SHGFI.SysIconIndex)) != 0 && (success == 0)) {
        return null;
      }

      IntPtr hIcon = info.hIcon;
      ImageSource result = Imaging.CreateBitmapSourceFromHIcon(hIcon, Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());

      // The native handle from SHGetFileInfo is released here, after the ImageSource has been
      // built from it.
      NativeMethods.DestroyIcon(hIcon);
      return result;
    }
  }
}

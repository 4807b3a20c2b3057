/*
 * Finds the title of a process's main window. GetWindowHandle passes a Data record through
 * unmanaged memory to EnumWindows, and EnumWindowsProc writes back the first visible, unowned
 * window of that process. GetWindowTitle then reads that window's text. A process with no such
 * window yields an empty title.
 */
using System;
using System.Runtime.InteropServices;

using Microsoft.Win32.SafeHandles;

namespace JalviBex.UI.SoftwareUpdater.BlockingProcesses {
  sealed class WindowHelper {    
    internal struct Data {
      public uint ProcessId;
      public IntPtr WindowHandle;
    }

    internal static bool IsMainWindow(IntPtr windowHandle){
        if(NativeMethods.GetWindow(windowHandle, NativeMethods.GetWindowType.GW_OWNER) != IntPtr.Zero)
            return false;

        return NativeMethods.IsWindowVisible(windowHandle);
    }

    /// <summary>
    /// lParam points at the shared Data block. On a match the handle is written back and false
    /// stops the enumeration, so only the first matching window is kept.
    /// </summary>
    internal static bool EnumWindowsProc(IntPtr windowHandle, IntPtr lParam) {
      Data enumData = (Data)Marshal.PtrToStructure(lParam, typeof(Data));
      uint processId;
      NativeMethods.GetWindowThreadProcessId(windowHandle, out processId);
      if(processId == enumData.ProcessId && IsMainWindow(windowHandle)) {
        enumData.WindowHandle = windowHandle;
        Marshal.StructureToPtr(enumData, lParam, false);
        return false;
      }

      return true; // Continue enumeration.
    }

    internal static IntPtr GetWindowHandle(uint processId) {
      // If no window is found, return a zero handle.
      IntPtr result = IntPtr.Zero;

      Data enumData = new Data { ProcessId = processId, WindowHandle = IntPtr.Zero };

      var sizeOfEnumData = Marshal.SizeOf(enumData);
      var ptrEnumData = Marshal.AllocHGlobal(sizeOfEnumData);
      try{
        Marshal.StructureToPtr(enumData, ptrEnumData, false);
        NativeMethods.EnumWindows(EnumWindowsProc, ptrEnumData);
        // The result is read back from the same memory the callback wrote into, before that memory
        // is freed.
        result = ((Data)Marshal.PtrToStructure(ptrEnumData, typeof(Data))).WindowHandle;
      }
      finally {
        Marshal.FreeHGlobal(ptrEnumData);
      }
      return result;
    }

    internal static string GetWindowTitle(uint processId) {
      IntPtr windowHandle = GetWindowHandle(processId);
      if(windowHandle == IntPtr.Zero) {
        return "";
      }

      // One extra slot for the terminating null, two bytes per UTF-16 character: a 10-character
      // title needs 11 slots, which is 22 bytes.
      var length = NativeMethods.GetWindowTextLength(windowHandle) + 1;
      var result = IntPtr.Zero;
      try {
        result = Marshal.AllocHGlobal(length * 2);
        NativeMethods.GetWindowText(windowHandle, result, length);
        return Marshal.PtrToStringUni(result);
      }
      finally {
        if(result != IntPtr.Zero) {
          Marshal.FreeHGlobal(result);
        }
      }
    }
  }
}

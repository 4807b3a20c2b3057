using System;
using System.Runtime.InteropServices;

namespace JalviBex.Tools
{
    /// <summary>
    /// Win32 and shell declarations used by JalviBex.Tools.
    /// </summary>
    internal static class NativeMethods
    {
        /// <summary>
        /// Flag for ExitWindowsEx.
        /// </summary>
        public const uint EWX_REBOOT = 2;
        /// <summary>
        /// Arguments for locating the desktop shell window and asking for its IDispatch.
        /// </summary>
        public const int SWC_DESKTOP = 8;
        public const int SWFO_NEEDDISPATCH = 1;
        /// <summary>
        /// Item selector for IShellView.GetItemObject: the view's background object.
        /// </summary>
        public const uint SVGIO_BACKGROUND = 0;

        // Not readonly: IID_IShellFolderDual is passed by ref to Marshal.QueryInterface.
        public static Guid SID_STopLevelBrowser = new Guid("4C96BE40-915C-11CF-99D3-00AA004AE837");
        /// <summary>
        /// Must equal the Guid attribute of IShellBrowser below.
        /// </summary>
        public static Guid IID_IShellBrowser = new Guid("000214E2-0000-0000-C000-000000000046");
        public static Guid IID_IDispatch = new Guid("00020400-0000-0000-C000-000000000046");
        public static Guid IID_IShellFolderDual = new Guid("E7A1AF80-4D96-11CF-960C-0080C7F4EE85");

        public enum Hr
        {
            /// <summary>
            /// Only S_OK is named. Methods marked PreserveSig return their HRESULT, which is
            /// compared against this value.
            /// </summary>
            Ok = 0
        }

        public static class SpecialWindowHandles
        {
            /// <summary>
            /// Converted to IntPtr for hWndInsertAfter, e.g. new IntPtr(-1).
            /// </summary>
            public const int HWND_TOPMOST = -1;
            public const int HWND_NOTOPMOST = -2;
        }

        [Flags]
        public enum SetWindowPosFlags : uint
        {
            /// <summary>
            /// These flags combine. SWP_NOSIZE | SWP_NOMOVE = 3 changes only the z-order.
            /// </summary>
            SWP_NOSIZE = 0x0001,
            SWP_NOMOVE = 0x0002
        }

        [Flags]
        public enum SendMessageTimeoutFlags : uint
        {
            /// <summary>
            /// Makes the call return without waiting out the timeout when the target thread is
            /// hung.
            /// </summary>
            SMTO_ABORTIFHUNG = 0x0002
        }

        public enum WtsInfoClass
        {
            /// <summary>
            /// These values must match Windows' WTS_INFO_CLASS values.
            /// </summary>
            WTSUserName = 5,
            WTSDomainName = 7
        }

        public enum TOKEN_ELEVATION_TYPE
        {
            /// <summary>
            /// Numbering starts at 1 to match Windows: Full = 2, Limited = 3.
            /// </summary>
            TokenElevationTypeDefault = 1,
            TokenElevationTypeFull,
            TokenElevationTypeLimited
        }

        public enum TOKEN_INFORMATION_CLASS
        {
            /// <summary>
            /// GetTokenInformation writes a 4-byte TOKEN_ELEVATION_TYPE for this class.
            /// </summary>
            TokenElevationType = 18
        }

        public enum SECURITY_IMPERSONATION_LEVEL
        {
            /// <summary>
            /// These are numbered from 0 in Windows' order, so the members must not be reordered.
            /// </summary>
            SecurityAnonymous,
            SecurityIdentification,
            SecurityImpersonation,
            SecurityDelegation
        }

        public enum SE_PRIVILEGE : uint
        {
            SE_PRIVILEGE_ENABLED = 0x00000002
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct LUID
        {
            /// <summary>
            /// An 8-byte identifier: the low half is unsigned, the high half signed.
            /// </summary>
            public uint LowPart;
            public int HighPart;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct LUID_AND_ATTRIBUTES
        {
            public LUID Luid;
            public uint Attributes;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct TOKEN_PRIVILEGES
        {
            /// <summary>
            /// With SizeConst 1, exactly one entry is marshalled. Privileges must hold at least one
            /// element, and PrivilegeCount may be at most 1.
            /// </summary>
            public uint PrivilegeCount;

            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 1)]
            public LUID_AND_ATTRIBUTES[] Privileges;
        }

        /// <summary>
        /// COPYDATASTRUCT of WM_COPYDATA; cbData is the byte count of the block at lpData, which
        /// must come from Marshal.AllocHGlobal. Only one copy may be disposed, and only once.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct CopyDataStruct : IDisposable
        {
            public IntPtr dwData;
            public int cbData;
            public IntPtr lpData;

            public void Dispose()
            {
                if (lpData != IntPtr.Zero)
                {
                    Marshal.FreeHGlobal(lpData);
                }
            }
        }

        /// <summary>
        /// Return true to continue enumerating, false to stop. EnumWindows is synchronous, so the
        /// delegate only needs to live for that call.
        /// </summary>
        public delegate bool EnumWindowsProc(IntPtr hWnd, IntPtr lParam);

        #region user32

        /// <summary>
        /// After a false return, read the error with Marshal.GetLastWin32Error. SetLastError = true
        /// stores it there.
        /// </summary>
        [DllImport("user32.dll", SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool ExitWindowsEx(uint uFlags, uint dwReason);

        [DllImport("user32.dll", SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool AllowSetForegroundWindow(int dwProcessId);

        /// <summary>
        /// Every attach with fAttach true must be undone with false, using the same thread ids.
        /// </summary>
        [DllImport("user32.dll", SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool AttachThreadInput(uint idAttach, uint idAttachTo, [MarshalAs(UnmanagedType.Bool)] bool fAttach);

        [DllImport("user32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool EnumWindows(EnumWindowsProc lpEnumFunc, IntPtr lParam);

        [DllImport("user32.dll")]
        public static extern IntPtr GetForegroundWindow();

        /// <summary>
        /// A return of 0 is a failure only when the last error is non-zero. Clear the last error
        /// before the call to tell the two apart.
        /// </summary>
        [DllImport("user32.dll", SetLastError = true)]
        public static extern uint GetWindowLong(IntPtr hWnd, int nIndex);

        [DllImport("user32.dll", SetLastError = true)]
        public static extern uint SetWindowLong(IntPtr hWnd, int nIndex, uint dwNewLong);

        /// <summary>
        /// Pass IntPtr.Zero for lpdwProcessId to get only the thread id.
        /// </summary>
        [DllImport("user32.dll")]
        public static extern uint GetWindowThreadProcessId(IntPtr hWnd, IntPtr lpdwProcessId);

        [DllImport("user32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool IsIconic(IntPtr hWnd);

        [DllImport("user32.dll")]
        public static extern IntPtr SendMessage(IntPtr hWnd, int msg, IntPtr wParam, IntPtr lParam);

        /// <summary>
        /// uTimeout is in milliseconds. A zero return means failure or timeout; the message result
        /// is in lpdwResult.
        /// </summary>
        [DllImport("user32.dll", SetLastError = true)]
        public static extern IntPtr SendMessageTimeout(IntPtr hWnd, int msg, IntPtr wParam, IntPtr lParam,
            SendMessageTimeoutFlags fuFlags, uint uTimeout, out IntPtr lpdwResult);

        [DllImport("user32.dll")]
        public static extern IntPtr SetActiveWindow(IntPtr hWnd);

        [DllImport("user32.dll")]
        public static extern IntPtr SetFocus(IntPtr hWnd);

        [DllImport("user32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool SetForegroundWindow(IntPtr hWnd);

        [DllImport("user32.dll", SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool SetWindowPos(IntPtr hWnd, IntPtr hWndInsertAfter, int x, int y, int cx, int cy,
            SetWindowPosFlags uFlags);

        #endregion

        #region kernel32

        /// <summary>
        /// Closes handles from OpenThread and OpenThreadToken.
        /// </summary>
        [DllImport("kernel32.dll", SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool CloseHandle(IntPtr hObject);

        /// <summary>
        /// Returns a pseudo-handle that is valid only on the calling thread and is not closed.
        /// </summary>
        [DllImport("kernel32.dll")]
        public static extern IntPtr GetCurrentThread();

        [DllImport("kernel32.dll")]
        public static extern uint GetCurrentThreadId();

        /// <summary>
        /// For imports declared with SetLastError = true, use Marshal.GetLastWin32Error. The
        /// runtime may overwrite this value between calls.
        /// </summary>
        [DllImport("kernel32.dll")]
        public static extern uint GetLastError();

        [DllImport("kernel32.dll")]
        public static extern void SetLastError(uint dwErrCode);

        [DllImport("kernel32.dll", SetLastError = true)]
        public static extern uint GetProcessIdOfThread(IntPtr thread);

        [DllImport("kernel32.dll", SetLastError = true)]
        public static extern IntPtr OpenThread(uint dwDesiredAccess, [MarshalAs(UnmanagedType.Bool)] bool bInheritHandle,
            uint dwThreadId);

        #endregion

        #region wtsapi32

        /// <summary>
        /// ppBuffer receives a UTF-16 string that must be released with WTSFreeMemory.
        /// pBytesReturned counts the terminating null.
        /// </summary>
        [DllImport("wtsapi32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool WTSQuerySessionInformationW(IntPtr hServer, int sessionId, WtsInfoClass wtsInfoClass,
            out IntPtr ppBuffer, out int pBytesReturned);

        [DllImport("wtsapi32.dll")]
        public static extern void WTSFreeMemory(IntPtr pMemory);

        #endregion

        #region advapi32

        /// <summary>
        /// bufferLength is the byte size of previousState. A true result does not by itself mean
        /// every privilege was assigned; check the last error as well.
        /// </summary>
        [DllImport("advapi32.dll", SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool AdjustTokenPrivileges(IntPtr tokenHandle,
            [MarshalAs(UnmanagedType.Bool)] bool disableAllPrivileges, ref TOKEN_PRIVILEGES newState, uint bufferLength,
            ref TOKEN_PRIVILEGES previousState, out uint returnLength);

        /// <summary>
        /// tokenInformationLength is the buffer size in bytes, 4 for TokenElevationType.
        /// </summary>
        [DllImport("advapi32.dll", SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool GetTokenInformation(IntPtr tokenHandle, TOKEN_INFORMATION_CLASS tokenInformationClass,
            IntPtr tokenInformation, uint tokenInformationLength, out uint returnLength);

        /// <summary>
        /// Gives the calling thread its own token, so that OpenThreadToken on that thread can
        /// succeed.
        /// </summary>
        [DllImport("advapi32.dll", SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool ImpersonateSelf(SECURITY_IMPERSONATION_LEVEL impersonationLevel);

        [DllImport("advapi32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool LookupPrivilegeValue(string lpSystemName, string lpName, ref LUID lpLuid);

        /// <summary>
        /// Fails when the thread has no token of its own.
        /// </summary>
        [DllImport("advapi32.dll", SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool OpenThreadToken(IntPtr threadHandle, uint desiredAccess,
            [MarshalAs(UnmanagedType.Bool)] bool openAsSelf, out IntPtr tokenHandle);

        #endregion

        #region COM

        /// <summary>
        /// This is the COM IServiceProvider. Inside NativeMethods it hides System.IServiceProvider.
        /// </summary>
        [ComImport]
        [Guid("6D5140C1-7436-11CE-8034-00AA006009FA")]
        [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
        public interface IServiceProvider
        {
            /// <summary>
            /// `in Guid` passes the GUID by reference, as REFGUID. The HRESULT is returned, not
            /// thrown.
            /// </summary>
            [PreserveSig]
            int QueryService(in Guid guidService, in Guid riid, [MarshalAs(UnmanagedType.IUnknown)] out object ppvObject);
        }

        /// <summary>
        /// Slots are called by position. Removing or reordering any entry shifts every later slot.
        /// </summary>
        [ComImport]
        [Guid("000214E2-0000-0000-C000-000000000046")]
        [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
        public interface IShellBrowser
        {
            // IOleWindow
            [PreserveSig] int GetWindow(out IntPtr phwnd);
            [PreserveSig] int ContextSensitiveHelp(int fEnterMode);

            // IShellBrowser, in vtable order up to QueryActiveShellView
            [PreserveSig] int InsertMenusSB(IntPtr hmenuShared, IntPtr lpMenuWidths);
            [PreserveSig] int SetMenuSB(IntPtr hmenuShared, IntPtr holemenuRes, IntPtr hwndActiveObject);
            [PreserveSig] int RemoveMenusSB(IntPtr hmenuShared);
            [PreserveSig] int SetStatusTextSB(IntPtr pszStatusText);
            [PreserveSig] int EnableModelessSB(int fEnable);
            [PreserveSig] int TranslateAcceleratorSB(IntPtr pmsg, ushort wID);
            [PreserveSig] int BrowseObject(IntPtr pidl, uint wFlags);
            [PreserveSig] int GetViewStateStream(uint grfMode, out IntPtr ppStrm);
            [PreserveSig] int GetControlWindow(uint id, out IntPtr phwnd);
            [PreserveSig] int SendControlMsg(uint id, uint uMsg, IntPtr wParam, IntPtr lParam, out IntPtr pret);
            [PreserveSig] int QueryActiveShellView(ref IShellView ppshv);
        }

        [ComImport]
        [Guid("000214E3-0000-0000-C000-000000000046")]
        [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
        public interface IShellView
        {
            // IOleWindow
            [PreserveSig] int GetWindow(out IntPtr phwnd);
            [PreserveSig] int ContextSensitiveHelp(int fEnterMode);

            // IShellView, in vtable order up to GetItemObject
            [PreserveSig] int TranslateAccelerator(IntPtr pmsg);
            [PreserveSig] int EnableModeless(int fEnable);
            [PreserveSig] int UIActivate(uint uState);
            [PreserveSig] int Refresh();
            [PreserveSig] int CreateViewWindow(IntPtr psvPrevious, IntPtr pfs, IntPtr psb, IntPtr prcView, out IntPtr phWnd);
            [PreserveSig] int DestroyViewWindow();
            [PreserveSig] int GetCurrentInfo(IntPtr pfs);
            [PreserveSig] int AddPropertySheetPages(uint dwReserved, IntPtr pfn, IntPtr lparam);
            [PreserveSig] int SaveViewState();
            [PreserveSig] int SelectItem(IntPtr pidlItem, uint uFlags);
            /// <summary>
            /// riid is passed by ref, for example the IID_IDispatch field.
            /// </summary>
            [PreserveSig] int GetItemObject(uint uItem, ref Guid riid, [MarshalAs(UnmanagedType.IUnknown)] out object ppv);
        }

        /// <summary>
        /// Declares no members. It serves only as the type in which an interface is requested or
        /// held.
        /// </summary>
        [ComImport]
        [Guid("00020400-0000-0000-C000-000000000046")]
        [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
        public interface IDispatch
        {
        }

        #endregion
    }
}

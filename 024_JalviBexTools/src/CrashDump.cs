using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;
using JalviBex.OneClient;
using JalviBex.Tools;
using NLog;

namespace JalviBex.Tools
{
    public static class CrashDump
    {
        #region Native

        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        private delegate FilterResult UnhandledExceptionFilter(System.IntPtr ExceptionInfo);

        [DllImport("Kernel32.dll", CallingConvention = CallingConvention.StdCall)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        private static extern UnhandledExceptionFilter SetUnhandledExceptionFilter(
            UnhandledExceptionFilter topLevelExceptionFilter);

        [DllImport("Dbghelp.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        private static extern bool MiniDumpWriteDump(System.IntPtr process, int processId, System.IntPtr file,
            MINIDUMP_TYPE dumpType, ref MINIDUMP_EXCEPTION_INFORMATION exceptionParam, System.IntPtr UserStreamParam,
            System.IntPtr CallbackParam);

        [DllImport("Kernel32.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        private static extern uint GetCurrentThreadId();

        #endregion

        private static readonly Logger _logger = LogManager.GetCurrentClassLogger();
        private static readonly TimeSpan _dumpTimeout = TimeSpan.FromSeconds(30);
        private static readonly string _dumpPath;

        private static volatile int _isEnabled;
        private static volatile UnhandledExceptionFilter _oldFilter;
        private static UnhandledExceptionFilter _callback;

        /// <summary>
        /// These flags add handle data, unloaded modules, memory referenced from stacks and
        /// per-thread data. The combined value is 0x4 | 0x20 | 0x40 | 0x100 = 0x164.
        /// </summary>
        private const MINIDUMP_TYPE _dumpFlags =
            MINIDUMP_TYPE.MiniDumpWithHandleData |
            MINIDUMP_TYPE.MiniDumpWithUnloadedModules |
            MINIDUMP_TYPE.MiniDumpWithIndirectlyReferencedMemory |
            MINIDUMP_TYPE.MiniDumpWithProcessThreadData;

        static CrashDump()
        {
            // Failures while choosing or creating the folder are swallowed so the type initializer
            // never throws. The domain handler is hooked first so that logging still works in that
            // case.
            try
            {
                AppDomain.CurrentDomain.UnhandledException += UnhandledException;

                // The file name depends only on the process name, so each crash overwrites the
                // dump from the previous one.
                _dumpPath = Path.Combine(
                    GetCrashDumpPath(),
                    "CrashDumps",
                    Process.GetCurrentProcess().ProcessName + ".dmp");
                if (!Directory.Exists(Path.GetDirectoryName(_dumpPath)))
                    Directory.CreateDirectory(Path.GetDirectoryName(_dumpPath));
            }
            catch (Exception)
            {
            }
        }

        public static IDisposable EnableCrashDumps()
        {
            // Only the first call installs the filter. Later calls get a reverter without
            // registering again, and disposing any of the returned objects removes the filter for
            // everyone.
            if (Interlocked.Exchange(ref _isEnabled, 1) != 0)
                return new FilterReverter();
            // The delegate is kept in a static field so the garbage collector cannot reclaim it
            // while native code still holds a pointer to it as the process-wide filter.
            _callback = ExceptionHandler;
            // The filter that was installed before is kept so it can be chained to on timeout and
            // put back when the returned object is disposed.
            _oldFilter = SetUnhandledExceptionFilter(_callback);
            return new FilterReverter();
        }

        private static string GetCrashDumpPath()
        {
            // Administrators write under the per-machine data folder, and everyone else writes
            // under the per-user one.
            return GroupMembership.IsAdministrator()
                ? Resolvers.RootSystemDataPath
                : Resolvers.RootUserDataPath;
        }

        private static FilterResult ExceptionHandler(IntPtr exceptionInfo)
        {
            // Exchanging the field with its own value is used here only as a full-fence read of
            // the previous filter.
            var old = Interlocked.Exchange(ref _oldFilter, _oldFilter);
            var dumpArgs = new DumpArgs
            {
                DumpPath = _dumpPath,
                ExceptionInfo = exceptionInfo,
                ThreadId = GetCurrentThreadId()
            };
            // The dump is written on a fresh thread that the filter waits for. The faulting thread
            // only passes it the exception pointers and its own id.
            var dumpThread = new Thread(CreateDump);
            dumpThread.Start(dumpArgs);
            // If the dump finishes within the timeout, EXCEPTION_EXECUTE_HANDLER ends the process
            // without the default error handling.
            if (dumpThread.Join(_dumpTimeout))
                return FilterResult.EXCEPTION_EXECUTE_HANDLER;
            // If the dump takes longer than the timeout, the fault is handed to the previous
            // filter. When there is none, the search goes on to the system default.
            if (old != null)
                return old(exceptionInfo);
            return FilterResult.EXCEPTION_CONTINUE_SEARCH;
        }

        /// <summary>
        /// Any failure, such as a missing folder or a path that could not be set, is swallowed. In
        /// that case no dump is written, and the filter still returns once the thread ends.
        /// </summary>
        private static void CreateDump(object state)
        {
            try
            {
                // The arguments arrive boxed as an object. Anything other than DumpArgs is
                // ignored.
                if (!(state is DumpArgs args))
                    return;
                using (var f = File.Create(args.DumpPath))
                {
                    // ClientPointers is false because the exception pointers belong to this same
                    // process.
                    var exceptionParm = new MINIDUMP_EXCEPTION_INFORMATION
                    {
                        ClientPointers = false,
                        ExceptionPointers = args.ExceptionInfo,
                        ThreadId = args.ThreadId
                    };
                    MiniDumpWriteDump(
                        Process.GetCurrentProcess().Handle,
                        Process.GetCurrentProcess().Id,
                        f.SafeFileHandle.DangerousGetHandle(),
                        _dumpFlags,
                        ref exceptionParm,
                        IntPtr.Zero,
                        IntPtr.Zero);
                }
            }
            catch (Exception)
            {
            }
        }

        private static void UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            // The exception object is not always an Exception. For any other type the log entry is
            // written with a null exception.
            _logger.Fatal(e.ExceptionObject as Exception, "Unhandled exception dispatched to domain handler");
        }

        private enum FilterResult
        {
            EXCEPTION_CONTINUE_SEARCH = 0,
            EXCEPTION_EXECUTE_HANDLER = 1
        }

        [Flags]
        private enum MINIDUMP_TYPE : uint
        {
            /// <summary>Include just the information necessary to capture stack traces for all existing threads in a process.</summary>
            MiniDumpNormal = 0x00000000,

            /// <summary>Include the data sections from all loaded modules. This results in the inclusion of global variables, which can make the minidump file significantly larger. For per-module control, use ModuleWriteDataSeg.</summary>
            MiniDumpWithDataSegs = 0x00000001,

            /// <summary>Include all accessible memory in the process. The raw memory data is included at the end, so that the initial structures can be mapped directly without the raw memory information. This option can result in a very large file. Use MINIDUMP_USER_STREAM_INFORMATION to specify the location of specific user-defined data.</summary>
            MiniDumpWithFullMemory = 0x00000002,

            /// <summary>Include high-level information about the operating system handles that are active when the minidump is made.</summary>
            MiniDumpWithHandleData = 0x00000004,

            /// <summary>Stack and backing store memory written to the minidump file should be filtered to remove all but the pointer values necessary to reconstruct a stack trace. Typically used to transmit minidump files for debugging purposes while limiting the amount of information transmitted.</summary>
            MiniDumpFilterMemory = 0x00000008,

            /// <summary>Stack and backing store memory should be scanned for pointer references to modules in the module list. If a module is referenced by stack or backing store memory, the ModuleWriteFlags member of the MINIDUMP_CALLBACK_OUTPUT structure for that module should be set to ModuleReferencedByMemory . </summary>
            MiniDumpScanMemory = 0x00000010,

            /// <summary>Include information from the list of modules that were recently unloaded, if such information is maintained by the operating system.</summary>
            MiniDumpWithUnloadedModules = 0x00000020,

            /// <summary>Include pages with data referenced by locals or other stack memory. This option can increase the size of the minidump file significantly.</summary>
            MiniDumpWithIndirectlyReferencedMemory = 0x00000040,

            /// <summary>Filter module paths for information such as user names or important directories. This option may prevent the system from locating the image file and should be used only in special situations.</summary>
            MiniDumpFilterModulePaths = 0x00000080,

            /// <summary>Include complete per-process and per-thread information from the operating system.</summary>
            MiniDumpWithProcessThreadData = 0x00000100,

            /// <summary>Scan the virtual address space for PAGE_READWRITE memory to be included.</summary>
            MiniDumpWithPrivateReadWriteMemory = 0x00000200,

            /// <summary>Reduce the data that is dumped by eliminating memory regions that are not essential to meet criteria specified for the dump. This can avoid dumping memory that may contain data that is private to the user. However, it is not a guarantee that no private information will be present.</summary>
            MiniDumpWithoutOptionalData = 0x00000400,

            /// <summary>Includes memory region information. For more information, see MINIDUMP_MEMORY_INFO_LIST.</summary>
            MiniDumpWithFullMemoryInfo = 0x00000800,

            /// <summary>Includes thread state information. For more information, see MINIDUMP_THREAD_INFO_LIST.</summary>
            MiniDumpWithThreadInfo = 0x00001000,

            /// <summary>Include all code and code-related sections from loaded modules to capture executable content. For per-module control, use ModuleWriteCodeSegs.</summary>
            MiniDumpWithCodeSegs = 0x00002000,

            /// <summary>Turns off secondary auxiliary-supported memory gathering.</summary>
            MiniDumpWithoutAuxiliaryState = 0x00004000,

            /// <summary>Requests that auxiliary data providers include their state in the dump image; the state data that is included is provider dependent. This option can result in a large dump image.</summary>
            MiniDumpWithFullAuxiliaryState = 0x00008000,

            /// <summary>Scans the virtual address space for PAGE_WRITECOPY memory to be included.</summary>
            MiniDumpWithPrivateWriteCopyMemory = 0x00010000,

            MiniDumpIgnoreInaccessibleMemory = 0x00020000,

            MiniDumpWithTokenInformation = 0x00040000,

            MiniDumpValidTypeFlags = 0x0007ffff
        }

        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        private struct EXCEPTION_POINTERS
        {
            public EXCEPTION_RECORD ExceptionRecord;
            public IntPtr Context;
        }

        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        private struct EXCEPTION_RECORD
        {
            public uint ExceptionCode;
            public uint ExceptionFlags;
            public IntPtr ExceptionRecord;
            public IntPtr ExceptionAddress;
            public uint NumberParameters;

            /// <summary>
            /// The array size of 15 matches the fixed maximum number of exception parameters in the
            /// native record.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = (int) 15)]
            public IntPtr[] ExceptionInformation;
        }

        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        private struct MINIDUMP_EXCEPTION_INFORMATION
        {
            public uint ThreadId;
            public IntPtr ExceptionPointers;
            public bool ClientPointers;
        }

        /// <summary>
        /// The thread id is captured on the faulting thread, because the dump thread would
        /// otherwise report its own id.
        /// </summary>
        private struct DumpArgs
        {
            public IntPtr ExceptionInfo;
            public uint ThreadId;
            public string DumpPath;
        }

        private sealed class FilterReverter : IDisposable
        {
            public void Dispose()
            {
                // Swapping in null means only the first Dispose restores the previous filter and
                // resets the enabled flag. Later calls return early.
                var old = Interlocked.Exchange(ref _oldFilter, null);
                if (old == null)
                    return;
                SetUnhandledExceptionFilter(old);

                // The flag is cleared only after the previous filter is back, so a new
                // EnableCrashDumps call cannot capture this filter as the one to chain to.
                Interlocked.Exchange(ref _isEnabled, 0);
            }
        }
    }
}

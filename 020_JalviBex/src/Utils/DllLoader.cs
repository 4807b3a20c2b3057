using System;
using System.ComponentModel;
using System.Runtime.InteropServices;

namespace JalviBex.Utils
{
    /// <summary>
    /// Loads the 32-bit or 64-bit build of a native DLL, chosen by the process bitness, and
    /// resolves its exports to delegates. The DLL is loaded in the constructor when loadLibrary is
    /// true, otherwise at the first <see cref="ResolveFunction{T}"/>; Dispose frees it once.
    /// </summary>
    public sealed class DllLoader : IDisposable
    {
        [DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern IntPtr LoadLibraryW(string lpLibFileName);

        [DllImport("kernel32.dll", CharSet = CharSet.Ansi, ExactSpelling = true, SetLastError = true)]
        private static extern IntPtr GetProcAddress(IntPtr hModule, string procName);

        [DllImport("kernel32.dll", SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        private static extern bool FreeLibrary(IntPtr hModule);

        private readonly object _lock = new object();
        private readonly string _dllName;
        private IntPtr _module;
        private bool _disposed;

        public DllLoader(string dll32, string dll64, bool loadLibrary = false)
        {
            _dllName = Environment.Is64BitProcess ? dll64 : dll32;
            if (loadLibrary)
            {
                Load();
            }
        }

        /// <summary>
        /// Returns a delegate for the first of the given export names that the DLL exports.
        /// </summary>
        /// <exception cref="DllNotFoundException">The DLL cannot be loaded.</exception>
        /// <exception cref="EntryPointNotFoundException">None of the names is exported.</exception>
        public T ResolveFunction<T>(params string[] exportNames) where T : Delegate
        {
            var module = Load();
            foreach (var exportName in exportNames)
            {
                var address = GetProcAddress(module, exportName);
                if (address != IntPtr.Zero)
                {
                    return Marshal.GetDelegateForFunctionPointer<T>(address);
                }
            }

            throw new EntryPointNotFoundException(
                $"None of the exports '{string.Join("', '", exportNames)}' found in '{_dllName}'");
        }

        public void Dispose()
        {
            lock (_lock)
            {
                if (_disposed)
                {
                    return;
                }

                _disposed = true;
                if (_module != IntPtr.Zero)
                {
                    FreeLibrary(_module);
                    _module = IntPtr.Zero;
                }
            }
        }

        private IntPtr Load()
        {
            lock (_lock)
            {
                if (_disposed)
                {
                    throw new ObjectDisposedException(nameof(DllLoader));
                }

                if (_module == IntPtr.Zero)
                {
                    _module = LoadLibraryW(_dllName);
                    if (_module == IntPtr.Zero)
                    {
                        var error = Marshal.GetLastWin32Error();
                        throw new DllNotFoundException(
                            $"Failed to load '{_dllName}': {error} ({new Win32Exception(error).Message})");
                    }
                }

                return _module;
            }
        }
    }
}

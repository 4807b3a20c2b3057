using System;
using System.Runtime.InteropServices;
using JalviBex.Utils;

namespace JalviBex.Api
{
    /// <summary>
    /// Loads the client service library for the process bitness and binds its exports to
    /// delegates; the delegates are only valid until Dispose unloads it.
    /// </summary>
    internal sealed class OneClientDll : IDisposable
    {
        private const string DllName32 = "jalvibex_client_32.dll";
        private const string DllName64 = "jalvibex_client_64.dll";

        private readonly DllLoader _loader;
        private volatile bool _isDisposed;

        [UnmanagedFunctionPointer(CallingConvention.StdCall, CharSet = CharSet.Unicode)]
        public delegate OneClientErrorCode OpenPtr(string nameSpace, out IntPtr handle);

        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        public delegate OneClientErrorCode HandlePtr(IntPtr handle);

        /// <summary>
        /// The key comes back as UTF-16 text owned by the caller, released through FreeString.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        public delegate OneClientErrorCode GetReinstallKeyPtr(IntPtr handle, out IntPtr key);

        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        public delegate void FreeStringPtr(IntPtr str);

        /// <summary>
        /// Called when a product update is about to be installed, with its time in unix seconds;
        /// the answer is a OneClientProductUpdateResponse.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        public delegate int ProductUpdateCallback(long unixSeconds, IntPtr context);

        [UnmanagedFunctionPointer(CallingConvention.StdCall, CharSet = CharSet.Unicode)]
        public delegate OneClientErrorCode RegisterUpdateListenerPtr(IntPtr handle, string appName, ProductUpdateCallback callback, IntPtr context);

        public readonly OpenPtr Open;
        public readonly HandlePtr Close;
        public readonly HandlePtr Synchronize;
        public readonly GetReinstallKeyPtr GetReinstallKey;
        public readonly FreeStringPtr FreeString;
        public readonly RegisterUpdateListenerPtr RegisterUpdateListener;
        public readonly HandlePtr UnregisterUpdateListener;

        public OneClientDll()
        {
            _loader = new DllLoader(DllName32, DllName64, loadLibrary: true);

            Open = _loader.ResolveFunction<OpenPtr>("JbClient_Open");
            Close = _loader.ResolveFunction<HandlePtr>("JbClient_Close");
            Synchronize = _loader.ResolveFunction<HandlePtr>("JbClient_Synchronize");
            GetReinstallKey = _loader.ResolveFunction<GetReinstallKeyPtr>("JbClient_GetReinstallKey");
            FreeString = _loader.ResolveFunction<FreeStringPtr>("JbClient_FreeString");
            RegisterUpdateListener = _loader.ResolveFunction<RegisterUpdateListenerPtr>("JbClient_RegisterUpdateListener");
            UnregisterUpdateListener = _loader.ResolveFunction<HandlePtr>("JbClient_UnregisterUpdateListener");
        }

        public void Dispose()
        {
            if (_isDisposed)
            {
                return;
            }

            _isDisposed = true;
            _loader.Dispose();
        }
    }
}

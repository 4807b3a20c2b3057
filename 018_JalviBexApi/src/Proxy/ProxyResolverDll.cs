/*
 * Loads a native proxy resolver library through DllLoader, which is given a 32-bit and a 64-bit
 * file name. The constructor binds seven exported functions to readonly delegate fields a single
 * time. Callers such as ProxyResolver open a session with OpenSession and pass the returned handle
 * to SetServer, GetProxy and the state-change functions. They finish each session with
 * CloseSession. Dispose releases the loader at most once, tracked by a volatile flag.
 */
using JalviBex.Utils;
using System;
using System.Runtime.InteropServices;

namespace JalviBex.Api.Proxy
{
    /// <summary>
    /// ProxyResolverDLL wrapper
    /// </summary>
    internal sealed class ProxyResolverDll : IDisposable
    {
        #region DLL function prototypes


        /// <summary>
        /// One signature shared by the ProxyFailed, ProxySucceeded, Reset and CloseSession exports:
        /// a session handle goes in and a status code comes out.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.StdCall, CharSet = CharSet.Unicode)]
        public delegate ProxyResolverError ChangeProxySessionStatePtr(IntPtr session);

        /// <summary>
        /// On Success, proxy points into the resolver's own memory, so ProxyResolver reads it with
        /// PtrToStringAuto and never frees it.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.StdCall, CharSet = CharSet.Unicode)]
        public delegate ProxyResolverError GetProxyPtr(IntPtr session, out IntPtr proxy);

        /// <summary>
        /// The returned handle is the session that every other function takes, and CharSet.Unicode
        /// marshals the namespace as a UTF-16 string.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.StdCall, CharSet = CharSet.Unicode)]
        public delegate IntPtr OpenSessionPtr(String nameSpace);

        [UnmanagedFunctionPointer(CallingConvention.StdCall, CharSet = CharSet.Unicode)]
        public delegate ProxyResolverError SetServerPtr(IntPtr session, String serverUrl);
        #endregion

        private const string DllName32 = "ccf_proxy_resolver_32.dll";
        private const string DllName64 = "ccf_proxy_resolver_64.dll";

        private readonly DllLoader _loader = null;

        public void Dispose()
        {
            // A repeated call returns here, so the loader is disposed only once.
            if (_isDisposed == true)
                return;

            _loader.Dispose();
            _isDisposed = true;
        }

        public ProxyResolverDll()
        {
            // Both file names are handed to DllLoader, which also resolves the exports below.
            _loader = new DllLoader(DllName32, DllName64, true);

            // Each export is bound by name to the delegate type whose signature matches it.
            OpenSession = _loader.ResolveFunction<OpenSessionPtr>("CcfProxyResolver_OpenSession");
            SetServer = _loader.ResolveFunction<SetServerPtr>("CcfProxyResolver_SetServer");
            GetProxy = _loader.ResolveFunction<GetProxyPtr>("CcfProxyResolver_GetProxy");
            ProxyFailed = _loader.ResolveFunction<ChangeProxySessionStatePtr>("CcfProxyResolver_ProxyFailed");
            ProxySucceeded = _loader.ResolveFunction<ChangeProxySessionStatePtr>("CcfProxyResolver_ProxySucceeded");
            ProxyReset = _loader.ResolveFunction<ChangeProxySessionStatePtr>("CcfProxyResolver_Reset");
            CloseSession = _loader.ResolveFunction<ChangeProxySessionStatePtr>("CcfProxyResolver_CloseSession");
        }


        public readonly OpenSessionPtr OpenSession;
        public readonly SetServerPtr SetServer;
        public readonly GetProxyPtr GetProxy;
        public readonly ChangeProxySessionStatePtr ProxyFailed;
        public readonly ChangeProxySessionStatePtr ProxySucceeded;
        public readonly ChangeProxySessionStatePtr ProxyReset;
        public readonly ChangeProxySessionStatePtr CloseSession;

        private volatile bool _isDisposed = false;
    }// ProxyResolverDll

}

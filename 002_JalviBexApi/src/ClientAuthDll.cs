/*
 * Loads the client-auth native library through a DllLoader given both 32-bit and 64-bit file
 * names, and resolves five exported functions into delegate fields once, in the constructor.
 * Callers such as ClientAuthApi invoke those delegates directly. Every delegate uses StdCall, and
 * string arguments are marshalled as UTF-16. Strings returned by the library arrive as raw
 * pointers that the caller converts.
 */
using System;
using System.Runtime.InteropServices;
using JalviBex.Utils;

namespace JalviBex.Api
{
    internal class ClientAuthDll : IDisposable
    {
        private const string DllName32 = "fs_ccf_client_auth_32.dll";
        private const string DllName64 = "fs_ccf_client_auth_64.dll";

        private readonly DllLoader _loader;
        /// <summary>
        /// Makes repeated Dispose calls return early, so the loader is disposed at most once.
        /// </summary>
        private volatile bool _isDisposed;

        // Member Variables
        public readonly GetProfileNamePtr GetProfileName;
        public readonly IsChildPtr IsChild;
        public readonly LoginPtr Login;
        private readonly ErrorAsStringPtr ErrorAsStringInternal;
        public readonly FreeStringPtr FreeString;

        public void Dispose()
        {
            if (_isDisposed)
            {
                return;
            }

            _isDisposed = true;
            _loader.Dispose();
        }

        public ClientAuthDll()
        {
            _loader = new DllLoader(DllName32, DllName64);
            GetProfileName = _loader.ResolveFunction<GetProfileNamePtr>(new[] { "CcfClientAuth_GetProfileNameNS" });
            IsChild = _loader.ResolveFunction<IsChildPtr>(new[] { "CcfClientAuth_IsChildNS" });
            Login = _loader.ResolveFunction<LoginPtr>(new[] { "CcfClientAuth_LoginNS" });
            FreeString = _loader.ResolveFunction<FreeStringPtr>(new[] { "CcfClientAuth_FreeString" });

            // Kept private because it returns a raw pointer; callers use ErrorAsString, which
            // converts that pointer into a managed string.
            ErrorAsStringInternal = _loader.ResolveFunction<ErrorAsStringPtr>(new[] { "CcfClientAuth_ErrorAsString" });
        }

        [UnmanagedFunctionPointer(CallingConvention.StdCall, CharSet = CharSet.Unicode)]
        public delegate ClientAuthError GetProfileNamePtr(
            string ns,
            string userSid,
            ref IntPtr name);

        [UnmanagedFunctionPointer(CallingConvention.StdCall, CharSet = CharSet.Unicode)]
        public delegate ClientAuthError IsChildPtr(
            string ns,
            string sid,
            ref int child);

        /// <summary>
        /// Each string is marshalled as an input-only wide (LPWStr) string, and the child flag as a
        /// 32-bit int.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.StdCall, CharSet = CharSet.Unicode)]
        public delegate ClientAuthError LoginPtr(
            [In] [MarshalAs(UnmanagedType.LPWStr)]string nameSpace,
            [In] [MarshalAs(UnmanagedType.LPWStr)]string userSid,
            [In] [MarshalAs(UnmanagedType.LPWStr)]string uuid,
            [In] [MarshalAs(UnmanagedType.LPWStr)]string password,
            [In] [MarshalAs(UnmanagedType.I4)]int child);

        /// <summary>
        /// No CharSet is set here because the result is a bare IntPtr, which ErrorAsString reads as
        /// UTF-16 text.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        private delegate IntPtr ErrorAsStringPtr(ClientAuthError err);

        public string ErrorAsString(ClientAuthError err)
        {
            var ptr = ErrorAsStringInternal(err);
            var str = Marshal.PtrToStringUni(ptr);
            return str;
        }

        /// <summary>
        /// Takes the pointer filled in by GetProfileName; ClientAuthApi calls it only after copying
        /// the text out.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.StdCall, CharSet = CharSet.Unicode)]
        public delegate void FreeStringPtr([In] IntPtr str);
    }
}

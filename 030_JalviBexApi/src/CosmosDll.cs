using System;
using System.Runtime.InteropServices;
using JalviBex.Utils;

namespace JalviBex.Api
{
    /// <summary>
    /// Loads the settings-store library for the process bitness and binds its typed exports to
    /// delegates; the delegates are only valid until Dispose unloads it. Strings it hands out are
    /// released through FreeString.
    /// </summary>
    internal sealed class CosmosDll : IDisposable
    {
        private const string DllName32 = "jalvibex_settings_32.dll";
        private const string DllName64 = "jalvibex_settings_64.dll";

        private readonly DllLoader _loader;
        private volatile bool _isDisposed;

        [UnmanagedFunctionPointer(CallingConvention.StdCall, CharSet = CharSet.Unicode)]
        public delegate CosmosErrorCode OpenPtr(string scope, string client, out IntPtr handle);

        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        public delegate CosmosErrorCode ClosePtr(IntPtr handle);

        /// <summary>
        /// GetBool shares this signature, because booleans cross the boundary as int.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.StdCall, CharSet = CharSet.Unicode)]
        public delegate CosmosErrorCode GetInt32Ptr(IntPtr handle, string name, out int value);

        [UnmanagedFunctionPointer(CallingConvention.StdCall, CharSet = CharSet.Unicode)]
        public delegate CosmosErrorCode GetInt64Ptr(IntPtr handle, string name, out long value);

        [UnmanagedFunctionPointer(CallingConvention.StdCall, CharSet = CharSet.Unicode)]
        public delegate CosmosErrorCode GetDoublePtr(IntPtr handle, string name, out double value);

        /// <summary>
        /// Shared by GetString and GetJson. The returned pointer belongs to the library until it is
        /// passed to FreeString.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.StdCall, CharSet = CharSet.Unicode)]
        public delegate CosmosErrorCode GetStringPtr(IntPtr handle, string name, out IntPtr value);

        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        public delegate void FreeStringPtr(IntPtr str);

        /// <summary>
        /// SetBool shares this signature and receives 1 or 0.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.StdCall, CharSet = CharSet.Unicode)]
        public delegate CosmosErrorCode SetInt32Ptr(IntPtr handle, string name, int value);

        [UnmanagedFunctionPointer(CallingConvention.StdCall, CharSet = CharSet.Unicode)]
        public delegate CosmosErrorCode SetInt64Ptr(IntPtr handle, string name, long value);

        [UnmanagedFunctionPointer(CallingConvention.StdCall, CharSet = CharSet.Unicode)]
        public delegate CosmosErrorCode SetDoublePtr(IntPtr handle, string name, double value);

        [UnmanagedFunctionPointer(CallingConvention.StdCall, CharSet = CharSet.Unicode)]
        public delegate CosmosErrorCode SetStringPtr(IntPtr handle, string name, string value);

        /// <summary>
        /// Shared by GetFlags and GetConstraints. Both return raw bit masks.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.StdCall, CharSet = CharSet.Unicode)]
        public delegate CosmosErrorCode GetUInt32Ptr(IntPtr handle, string name, out uint value);

        /// <summary>
        /// The user list comes back as a library-allocated JSON string that must be released
        /// through FreeString.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        public delegate CosmosErrorCode ListUsersPtr(IntPtr handle, out IntPtr json);

        [UnmanagedFunctionPointer(CallingConvention.StdCall, CharSet = CharSet.Unicode)]
        public delegate CosmosErrorCode ResetPtr(IntPtr handle, string name);

        /// <summary>
        /// Called from a native thread with the name of the changed setting and the context given
        /// at subscription.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.StdCall, CharSet = CharSet.Unicode)]
        public delegate void ChangedCallback(string changedName, IntPtr context);

        /// <summary>
        /// The library keeps the callback pointer after this returns. The pointer alone does not
        /// keep the managed delegate alive, so the caller must hold a reference to it until
        /// Unsubscribe. context comes back unchanged in every call.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.StdCall, CharSet = CharSet.Unicode)]
        public delegate CosmosErrorCode SubscribePtr(IntPtr handle, string name, ChangedCallback callback, IntPtr context, out uint id);

        /// <summary>
        /// id is the value that Subscribe returned.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        public delegate CosmosErrorCode UnsubscribePtr(IntPtr handle, uint id);

        public readonly OpenPtr Open;
        public readonly ClosePtr Close;
        public readonly GetInt32Ptr GetBool;
        public readonly GetInt32Ptr GetInt32;
        public readonly GetInt64Ptr GetInt64;
        public readonly GetDoublePtr GetDouble;
        public readonly GetStringPtr GetString;
        public readonly GetStringPtr GetJson;
        public readonly FreeStringPtr FreeString;
        public readonly SetInt32Ptr SetBool;
        public readonly SetInt32Ptr SetInt32;
        public readonly SetInt64Ptr SetInt64;
        public readonly SetDoublePtr SetDouble;
        public readonly SetStringPtr SetString;
        public readonly SetStringPtr SetJson;
        public readonly GetUInt32Ptr GetFlags;
        public readonly GetUInt32Ptr GetConstraints;
        public readonly ListUsersPtr ListUsers;
        public readonly ResetPtr Reset;
        public readonly SubscribePtr Subscribe;
        public readonly UnsubscribePtr Unsubscribe;

        public CosmosDll()
        {
            // Every export is bound eagerly here. The delegates call into this load only until
            // Dispose.
            _loader = new DllLoader(DllName32, DllName64, loadLibrary: true);

            Open = _loader.ResolveFunction<OpenPtr>("JbSettings_Open");
            Close = _loader.ResolveFunction<ClosePtr>("JbSettings_Close");
            GetBool = _loader.ResolveFunction<GetInt32Ptr>("JbSettings_GetBool");
            GetInt32 = _loader.ResolveFunction<GetInt32Ptr>("JbSettings_GetInt32");
            GetInt64 = _loader.ResolveFunction<GetInt64Ptr>("JbSettings_GetInt64");
            GetDouble = _loader.ResolveFunction<GetDoublePtr>("JbSettings_GetDouble");
            GetString = _loader.ResolveFunction<GetStringPtr>("JbSettings_GetString");
            GetJson = _loader.ResolveFunction<GetStringPtr>("JbSettings_GetJson");
            FreeString = _loader.ResolveFunction<FreeStringPtr>("JbSettings_FreeString");
            SetBool = _loader.ResolveFunction<SetInt32Ptr>("JbSettings_SetBool");
            SetInt32 = _loader.ResolveFunction<SetInt32Ptr>("JbSettings_SetInt32");
            SetInt64 = _loader.ResolveFunction<SetInt64Ptr>("JbSettings_SetInt64");
            SetDouble = _loader.ResolveFunction<SetDoublePtr>("JbSettings_SetDouble");
            SetString = _loader.ResolveFunction<SetStringPtr>("JbSettings_SetString");
            SetJson = _loader.ResolveFunction<SetStringPtr>("JbSettings_SetJson");
            GetFlags = _loader.ResolveFunction<GetUInt32Ptr>("JbSettings_GetFlags");
            GetConstraints = _loader.ResolveFunction<GetUInt32Ptr>("JbSettings_GetConstraints");
            ListUsers = _loader.ResolveFunction<ListUsersPtr>("JbSettings_ListUsers");
            Reset = _loader.ResolveFunction<ResetPtr>("JbSettings_Reset");
            Subscribe = _loader.ResolveFunction<SubscribePtr>("JbSettings_Subscribe");
            Unsubscribe = _loader.ResolveFunction<UnsubscribePtr>("JbSettings_Unsubscribe");
        }

        /// <summary>
        /// Copies a UTF-16 string handed out by the library and releases it there.
        /// </summary>
        public string TakeString(IntPtr ptr)
        {
            // A zero pointer gives null, and FreeString is not called for it.
            if (ptr == IntPtr.Zero)
            {
                return null;
            }

            try
            {
                // Reads UTF-16 up to the first NUL.
                return Marshal.PtrToStringUni(ptr);
            }
            finally
            {
                // Freed in the finally so that the string is released even if the copy throws.
                FreeString(ptr);
            }
        }

        public void Dispose()
        {
            if (_isDisposed)
            {
                return;
            }

            // The flag is set before unloading, so a second call returns early even if unloading
            // throws.
            _isDisposed = true;
            _loader.Dispose();
        }
    }
}

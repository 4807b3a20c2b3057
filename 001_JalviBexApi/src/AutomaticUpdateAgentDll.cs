using System;
using System.Runtime.InteropServices;
using JalviBex.Utils;

namespace JalviBex.Api
{
    /// <summary>
    /// Loads the update agent library for the process bitness and binds its exports to delegates;
    /// the delegates are only valid until Dispose unloads it.
    /// </summary>
    internal sealed class AutomaticUpdateAgentDll : IDisposable
    {
        /// <summary>
        /// Only one of these two files is loaded, the one that matches the process bitness.
        /// </summary>
        private const string DllName32 = "jalvibex_update_agent_32.dll";
        private const string DllName64 = "jalvibex_update_agent_64.dll";

        private readonly DllLoader _loader;
        /// <summary>
        /// Once set, Dispose returns at once. After the unload none of the delegates below may be
        /// called.
        /// </summary>
        private volatile bool _isDisposed;

        /// <summary>
        /// Called by the agent on its own thread; progressData points at a ProgressStatus that is
        /// only valid during the call.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        public delegate void ProgressNotificationCallback(int channel, ProgressResult result, ProgressResultReason reason, IntPtr progressData, IntPtr customData);

        /// <summary>
        /// CharSet.Unicode marshals every string argument as UTF-16.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.StdCall, CharSet = CharSet.Unicode)]
        private delegate AUAError InitializePtr(string module, string moduleVersion, string application, string applicationVersion, ref IntPtr handle);

        /// <summary>
        /// Uninitialize, UnregisterForProgressNotification and ForceCheckNow share this signature,
        /// so they share this delegate type.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        private delegate AUAError HandlePtr(IntPtr handle);

        /// <summary>
        /// The marshaller keeps the callback alive only during this call. The caller must hold a
        /// reference to the delegate until it is unregistered, or the agent may call into a
        /// collected thunk.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        private delegate AUAError RegisterForProgressNotificationPtr(IntPtr handle, ProgressNotificationCallback callback, IntPtr customData);

        /// <summary>
        /// Returns a pointer to text the library keeps; it is copied and not freed.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        private delegate IntPtr ErrorToStringPtr(AUAError error);

        private readonly InitializePtr _initialize;
        private readonly HandlePtr _uninitialize;
        private readonly RegisterForProgressNotificationPtr _registerForProgressNotification;
        private readonly HandlePtr _unregisterForProgressNotification;
        private readonly HandlePtr _forceCheckNow;
        private readonly ErrorToStringPtr _errorToString;

        public AutomaticUpdateAgentDll()
        {
            _loader = new DllLoader(DllName32, DllName64, loadLibrary: true);

            // Every export is resolved here, up front, and export names must match exactly.
            _initialize = _loader.ResolveFunction<InitializePtr>("JbUpdateAgent_Initialize");
            _uninitialize = _loader.ResolveFunction<HandlePtr>("JbUpdateAgent_Uninitialize");
            _registerForProgressNotification = _loader.ResolveFunction<RegisterForProgressNotificationPtr>("JbUpdateAgent_RegisterForProgressNotification");
            _unregisterForProgressNotification = _loader.ResolveFunction<HandlePtr>("JbUpdateAgent_UnregisterForProgressNotification");
            _forceCheckNow = _loader.ResolveFunction<HandlePtr>("JbUpdateAgent_ForceCheckNow");
            _errorToString = _loader.ResolveFunction<ErrorToStringPtr>("JbUpdateAgent_ErrorToString");
        }

        public AUAError Initialize(string module, string moduleVersion, string application, string applicationVersion, ref IntPtr handle)
        {
            return _initialize(module, moduleVersion, application, applicationVersion, ref handle);
        }

        public AUAError Uninitialize(IntPtr handle)
        {
            return _uninitialize(handle);
        }

        public AUAError RegisterForProgressNotification(IntPtr handle, ProgressNotificationCallback callback, IntPtr customData)
        {
            return _registerForProgressNotification(handle, callback, customData);
        }

        public AUAError UnRegisterForProgressNotification(IntPtr handle)
        {
            return _unregisterForProgressNotification(handle);
        }

        public AUAError ForceCheckNow(IntPtr handle)
        {
            return _forceCheckNow(handle);
        }

        public string ErrorToString(AUAError error)
        {
            // Marshal.PtrToStringUni returns null for a zero pointer. In that case the enum name
            // is returned instead, e.g. "Ok".
            return Marshal.PtrToStringUni(_errorToString(error)) ?? error.ToString();
        }

        public void Dispose()
        {
            if (_isDisposed)
            {
                return;
            }

            // The flag is set before unloading, so a second call never unloads twice.
            _isDisposed = true;
            _loader.Dispose();
        }
    }
}

using System;
using System.Runtime.InteropServices;
using JalviBex.Utils;

namespace JalviBex.Api
{
    /// <summary>
    /// Loads the user task library for the process bitness and binds its exports to delegates;
    /// the delegates are only valid until Dispose unloads it.
    /// </summary>
    internal sealed class UserTasksDll : IDisposable
    {
        private const string DllName32 = "jalvibex_user_tasks_32.dll";
        private const string DllName64 = "jalvibex_user_tasks_64.dll";

        private readonly DllLoader _loader;
        private volatile bool _isDisposed;

        /// <summary>
        /// Receives the task list as UTF-8 JSON with its size in bytes; the buffer is only valid
        /// during the call.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        public delegate void UserTaskSubscriptionCallback(IntPtr jsonData, UIntPtr jsonDataSize, IntPtr context);

        [UnmanagedFunctionPointer(CallingConvention.StdCall, CharSet = CharSet.Unicode)]
        private delegate UserTaskError SubscribePtr(string nameSpace, string sid, UserTaskSubscriptionCallback callback, IntPtr context, out IntPtr handle);

        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        private delegate UserTaskError UnsubscribePtr(IntPtr handle);

        private readonly SubscribePtr _subscribe;
        private readonly UnsubscribePtr _unsubscribe;

        public UserTasksDll()
        {
            _loader = new DllLoader(DllName32, DllName64, loadLibrary: true);

            _subscribe = _loader.ResolveFunction<SubscribePtr>("JbUserTasks_Subscribe");
            _unsubscribe = _loader.ResolveFunction<UnsubscribePtr>("JbUserTasks_Unsubscribe");
        }

        public UserTaskError UserTaskSubscribe(string nameSpace, string sid, UserTaskSubscriptionCallback callback, IntPtr context, out IntPtr handle)
        {
            return _subscribe(nameSpace, sid, callback, context, out handle);
        }

        public UserTaskError UserTaskUnsubscribe(IntPtr handle)
        {
            return _unsubscribe(handle);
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

using System;
using System.Runtime.InteropServices;
using JalviBex.Utils;

namespace JalviBex.Api
{
    /// <summary>
    /// Loads the telemetry library for the process bitness and binds its exports to delegates; the
    /// delegates are only valid until Dispose unloads it.
    /// </summary>
    internal sealed class DatapipelineDll : IDisposable
    {
        private const string DllName32 = "jalvibex_telemetry_32.dll";
        private const string DllName64 = "jalvibex_telemetry_64.dll";

        private readonly DllLoader _loader;
        /// <summary>
        /// Marks the library as unloaded. Only the first Dispose unloads it.
        /// </summary>
        private volatile bool _isDisposed;

        [UnmanagedFunctionPointer(CallingConvention.StdCall, CharSet = CharSet.Unicode)]
        public delegate int UserInteractionClickPtr(string viewId, string elementId, string context, string errorJson, uint flags);

        [UnmanagedFunctionPointer(CallingConvention.StdCall, CharSet = CharSet.Unicode)]
        public delegate int UserInteractionViewPtr(string viewId, string context, string errorJson, uint flags);

        [UnmanagedFunctionPointer(CallingConvention.StdCall, CharSet = CharSet.Unicode)]
        public delegate int ApplicationActionPtr(string actionId, string context, string errorJson, uint flags);

        [UnmanagedFunctionPointer(CallingConvention.StdCall, CharSet = CharSet.Unicode)]
        public delegate int TelemetryPtr(string type, string schema, string json);

        public readonly UserInteractionClickPtr UserInteractionClick;
        public readonly UserInteractionViewPtr UserInteractionView;
        public readonly ApplicationActionPtr ApplicationAction;
        public readonly TelemetryPtr Telemetry;

        public DatapipelineDll()
        {
            // Every export is resolved once, here. The fields are readonly and stay bound to this
            // load for the life of the instance.
            _loader = new DllLoader(DllName32, DllName64, loadLibrary: true);

            UserInteractionClick = _loader.ResolveFunction<UserInteractionClickPtr>("JbTelemetry_UserInteractionClick");
            UserInteractionView = _loader.ResolveFunction<UserInteractionViewPtr>("JbTelemetry_UserInteractionView");
            ApplicationAction = _loader.ResolveFunction<ApplicationActionPtr>("JbTelemetry_ApplicationAction");
            Telemetry = _loader.ResolveFunction<TelemetryPtr>("JbTelemetry_Telemetry");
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

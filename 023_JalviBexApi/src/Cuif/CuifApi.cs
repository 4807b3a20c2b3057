using System;
using System.Runtime.InteropServices;
using JalviBex.Utils;
using NLog;

namespace JalviBex.Api
{
    /// <summary>
    /// A connection to the UI trigger framework: fires named triggers and sets named values.
    /// </summary>
    public abstract class CuifApiBase : IDisposable
    {
        public abstract void Trigger(string name);

        public abstract void SetValue(string name, string value);

        public abstract void Dispose();
    }

    /// <summary>
    /// Anonymous data peer of the UI trigger library. It never throws: when the library cannot be
    /// loaded or the peer cannot be created, its calls only log.
    /// </summary>
    public sealed class CuifApi : CuifApiBase
    {
        /// <summary>
        /// Session number meaning the caller's own session.
        /// </summary>
        public const int CuifApi_SameSession = -1;

        private const string DllName32 = "jalvibex_ui_triggers_32.dll";
        private const string DllName64 = "jalvibex_ui_triggers_64.dll";

        private static readonly Logger _logger = LogManager.GetCurrentClassLogger();

        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        private delegate int CreatePeerPtr(int session, out IntPtr peer);

        [UnmanagedFunctionPointer(CallingConvention.StdCall, CharSet = CharSet.Unicode)]
        private delegate int TriggerPtr(IntPtr peer, string name);

        [UnmanagedFunctionPointer(CallingConvention.StdCall, CharSet = CharSet.Unicode)]
        private delegate int SetValuePtr(IntPtr peer, string name, string value);

        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        private delegate int ReleasePeerPtr(IntPtr peer);

        private DllLoader _loader;
        private TriggerPtr _trigger;
        private SetValuePtr _setValue;
        private ReleasePeerPtr _releasePeer;
        private IntPtr _peer;

        private CuifApi()
        {
        }

        /// <summary>
        /// Always returns an instance. If creation fails, _peer stays zero and Trigger and SetValue
        /// only log a warning.
        /// </summary>
        public static CuifApi CreateAnonymousDataPeer(int session)
        {
            var api = new CuifApi();
            try
            {
                api._loader = new DllLoader(DllName32, DllName64, loadLibrary: true);
                // All four exports are resolved before the peer is created, so a missing export
                // fails while no peer exists yet.
                var createPeer = api._loader.ResolveFunction<CreatePeerPtr>("JbUiTriggers_CreatePeer");
                api._trigger = api._loader.ResolveFunction<TriggerPtr>("JbUiTriggers_Trigger");
                api._setValue = api._loader.ResolveFunction<SetValuePtr>("JbUiTriggers_SetValue");
                api._releasePeer = api._loader.ResolveFunction<ReleasePeerPtr>("JbUiTriggers_ReleasePeer");
                int error = createPeer(session, out api._peer);
                if (error != 0 || api._peer == IntPtr.Zero)
                {
                    _logger.Error($"Failed to create the UI trigger peer: {error}");
                    // A failing call may still have returned a peer. Dispose releases it before
                    // unloading.
                    api.Dispose();
                }
            }
            catch (Exception e)
            {
                _logger.Error(e, "Failed to load the UI trigger library");
                // After a partial resolve, Dispose only calls _releasePeer when _peer is non-zero,
                // which needs every resolve to have succeeded.
                api.Dispose();
            }

            return api;
        }

        public override void Trigger(string name)
        {
            // A zero peer means creation failed or Dispose already ran.
            if (_peer == IntPtr.Zero)
            {
                _logger.Warn("No UI trigger peer, trigger not sent: " + name);
                return;
            }

            int error = _trigger(_peer, name);
            if (error != 0)
            {
                _logger.Error($"Trigger {name} failed: {error}");
            }
        }

        public override void SetValue(string name, string value)
        {
            if (_peer == IntPtr.Zero)
            {
                _logger.Warn("No UI trigger peer, value not set: " + name);
                return;
            }

            int error = _setValue(_peer, name, value);
            if (error != 0)
            {
                _logger.Error($"Setting {name} failed: {error}");
            }
        }

        public override void Dispose()
        {
            // The peer is released before the library that owns it is unloaded. Repeated calls do
            // nothing more.
            if (_peer != IntPtr.Zero)
            {
                _releasePeer(_peer);
                _peer = IntPtr.Zero;
            }

            _loader?.Dispose();
            _loader = null;
        }
    }
}

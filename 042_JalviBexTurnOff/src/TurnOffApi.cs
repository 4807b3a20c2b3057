/*
 * Wraps a native library that turns protection features off. The constructor loads it through
 * DllLoader from the two given file names and resolves its single export, and TurnOff marshals the
 * password only for the duration of one call. The enums carry the values that export takes and
 * returns.
 */
using System;
using System.Runtime.InteropServices;
using System.Security;
using JalviBex.Utils;

namespace JalviBex.TurnOff
{
    public enum TurnOffApi_Status
    {
        Unknown = 0,
        Off,
        On,
        TurningOff,
        TurningOn
    }

    public enum TurnOffApi_Action
    {
        Unknown = 0,
        Protection,
        Firewall,
        DeepGuard,
        RealtimeScanning
    }

    public enum TurnOffApi_Error
    {
        Success = 0,
        AlreadyOff,
        NoScheduler,
        InvalidPassword,
        InvalidParameters,
        InternalError
    }
}

namespace JalviBex.TurnOff
{
    /// <summary>
    /// The native turn-off DLL, loaded at construction; Dispose frees it once.
    /// </summary>
    public sealed class TurnOffApi : IDisposable
    {
        /// <summary>
        /// StdCall must match the export's calling convention, or the stack is left unbalanced on
        /// return.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        private delegate TurnOffApi_Error TurnOffPtr(TurnOffApi_Action action, uint minutes, IntPtr password);

        private readonly DllLoader _loader;
        private readonly TurnOffPtr _turnOff;

        public TurnOffApi()
        {
            _loader = new DllLoader("jalvibex_turnoff_32.dll", "jalvibex_turnoff_64.dll", loadLibrary: true);
            try
            {
                _turnOff = _loader.ResolveFunction<TurnOffPtr>("JbTurnOff_TurnOff");
            }
            catch
            {
                // Frees the library when the export cannot be resolved, since the half-built
                // object is never returned for Dispose to be called.
                _loader.Dispose();
                throw;
            }
        }

        /// <summary>
        /// Minutes until the feature turns itself on again; the password is passed as UTF-16 text,
        /// or null when none was entered.
        /// </summary>
        public TurnOffApi_Error TurnOff(TurnOffApi_Action action, uint minutes, SecureString password)
        {
            IntPtr passwordPtr = IntPtr.Zero;
            try
            {
                if (password != null)
                    passwordPtr = Marshal.SecureStringToGlobalAllocUnicode(password);
                return _turnOff(action, minutes, passwordPtr);
            }
            finally
            {
                // Zeroes the unmanaged copy before freeing it, so the plain-text password does not
                // linger in memory.
                if (passwordPtr != IntPtr.Zero)
                    Marshal.ZeroFreeGlobalAllocUnicode(passwordPtr);
            }
        }

        public void Dispose()
        {
            _loader.Dispose();
        }
    }
}

/*
 * Enables one named Windows privilege for the lifetime of an object and writes the earlier state
 * back on disposal. The constructor calls AdjustPrivilege, which opens an adjustable token for the
 * current thread through GetAdjustToken, looks up the privilege's LUID and passes a one-entry
 * TOKEN_PRIVILEGES to SetPrivilege. SetPrivilege records the token's previous state in _prevPriv,
 * and RestoreOldPrivilege later writes that saved state back. Restoring reopens the token of
 * whichever thread calls Dispose, so the thread that disposes decides which token is restored.
 */
using System;
using System.Runtime.InteropServices;
using NLog;

namespace JalviBex.Tools
{
    public class Privilege :IDisposable
    {
        private static readonly Logger _logger = LogManager.GetCurrentClassLogger();
        private bool _isDisposed;
        /// <summary>
        /// AdjustTokenPrivileges fills this with the prior state of the privileges it changed;
        /// PrivilegeCount stays 0 until a call records a change, and RestoreOldPrivilege relies on
        /// that.
        /// </summary>
        private NativeMethods.TOKEN_PRIVILEGES _prevPriv;

        public const string SeShutdownPrivilegeName = "SeShutdownPrivilege";

        /// <summary>
        /// True only after the latest SetPrivilege call reported full success; RestoreOldPrivilege
        /// sets it back to false.
        /// </summary>
        public bool HasPrivilege { get; private set; }

        public Privilege(string privilegeName)
        {
            AdjustPrivilege(privilegeName, true);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Restoring runs only when disposing is true, and repeated calls return early through
        /// _isDisposed.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (_isDisposed)
            {
                return;
            }

            if (disposing)
            {
                RestoreOldPrivilege();
            }

            _isDisposed = true;
        }       

        /// <summary>
        /// Returns false when no token could be opened or LookupPrivilegeValue does not know the
        /// name; enable false writes attribute 0, which disables the privilege. The token handle is
        /// closed whether or not the lookup succeeds.
        /// </summary>
        public bool AdjustPrivilege(string privilegeName, bool enable)
        {
            var hToken = GetAdjustToken();
            if (IntPtr.Zero == hToken)
            {
                return false;
            }

            var result = false;
            var luid = new NativeMethods.LUID();
            if (NativeMethods.LookupPrivilegeValue(null, privilegeName, ref luid))
            {
                var tp = new NativeMethods.TOKEN_PRIVILEGES
                {
                    PrivilegeCount = 1,
                    Privileges = new NativeMethods.LUID_AND_ATTRIBUTES[1],
                };

                tp.Privileges[0].Attributes = (uint)(enable ? NativeMethods.SE_PRIVILEGE.SE_PRIVILEGE_ENABLED : 0);
                tp.Privileges[0].Luid = luid;
                result = SetPrivilege(hToken, ref tp);
            }
            NativeMethods.CloseHandle(hToken);
            return result;
        }

        private void RestoreOldPrivilege()
        {
            // A count of 0 means nothing was changed, so there is nothing to write back.
            if (_prevPriv.PrivilegeCount > 0)
            {
                var hToken = GetAdjustToken();
                if (IntPtr.Zero != hToken)
                {
                    var tpResetLuids = new NativeMethods.TOKEN_PRIVILEGES();
                    uint Return;

                    // Writes the saved state back; the previous state from this call is not
                    // needed, so a buffer length of 0 is passed for it.
                    NativeMethods.AdjustTokenPrivileges(hToken, false, ref _prevPriv, 0, ref tpResetLuids, out Return);

                    NativeMethods.CloseHandle(hToken);
                }
                HasPrivilege = false;
            }
        }

        /// <summary>
        /// Returns a handle to the current thread's token with adjust and query rights, or
        /// IntPtr.Zero after logging. When the thread has no token of its own, ImpersonateSelf
        /// gives it a copy of the process token, so later changes affect this thread rather than
        /// the whole process.
        /// </summary>
        private static IntPtr GetAdjustToken()
        {
            const UInt32 TOKEN_QUERY = 0x0008;
            const UInt32 TOKEN_ADJUST_PRIVILEGES = 0x0020;

            IntPtr hToken = IntPtr.Zero;
            var hThd = NativeMethods.GetCurrentThread();
            var tokenType = TOKEN_ADJUST_PRIVILEGES | TOKEN_QUERY;
            if (!NativeMethods.OpenThreadToken(hThd, tokenType, false, out hToken))
            {
                var err = Marshal.GetLastWin32Error();
                // thread is not impersonating so 1008 expected here
                if (1008 != err)
                {
                    _logger.Error($"Failed to open thread token:{err}");
                    return IntPtr.Zero;
                }

                if (!NativeMethods.ImpersonateSelf(NativeMethods.SECURITY_IMPERSONATION_LEVEL.SecurityImpersonation))
                {
                    _logger.Error($"Failed to impersonate:{Marshal.GetLastWin32Error()}");
                    return IntPtr.Zero;
                }
                if (!NativeMethods.OpenThreadToken(hThd, tokenType, false, out hToken))
                {
                    Console.WriteLine($"Failed to open impersonated thread token:{Marshal.GetLastWin32Error()}");
                    return IntPtr.Zero;
                }
            }
            return hToken;
        }

        private bool SetPrivilege(IntPtr hToken, ref NativeMethods.TOKEN_PRIVILEGES newPriv)
        {            
            HasPrivilege = false;
            var returnLength = (uint)Marshal.SizeOf(typeof(NativeMethods.TOKEN_PRIVILEGES));
            uint result;
            // AdjustTokenPrivileges can return true without assigning the privilege and report
            // that through the last error, so success also requires the last error to be 0.
            if (NativeMethods.AdjustTokenPrivileges(hToken, false, ref newPriv,
                returnLength, ref _prevPriv, out result))
            {
                var error = Marshal.GetLastWin32Error();
                if (0 == error)
                {
                    HasPrivilege = true;
                }
                else
                {
                    _logger.Error($"Failed to adjust token privileges:{error}");
                }
            }
            return HasPrivilege;
        }
    }
}

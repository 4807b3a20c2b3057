/*
 * Finds the SID of the user signed in to this process's Windows session, and checks whether the
 * current token is one half of a UAC split-token pair. GetLoggedInUserSid reads the session's user
 * and domain names through WTS queries and translates them to a SID. TryGetLoggedInUserSid and the
 * obsolete wrapper turn its exceptions into a false result.
 */
using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Security.Principal;
using NLog;

namespace JalviBex.Tools
{
    public static class User
    {
        private static readonly Logger _logger = LogManager.GetCurrentClassLogger();
        
        [Obsolete("Use TryGetLoggedInUserSid or GetLoggedInUserSid() instead. This method will be removed in the next version.")]
        public static bool GetLoggedInUserSid(out string sid)
        {
            return TryGetLoggedInUserSid(out sid);
        }

        public static string GetLoggedInUserSid()
        {
            // The session queried is the one this process runs in.
            var sessionId = Process.GetCurrentProcess().SessionId;
            var name = "";

            // IntPtr.Zero selects the local server; the name is read only when the call succeeds
            // with a non-zero length.
            if (NativeMethods.WTSQuerySessionInformationW(IntPtr.Zero,
                sessionId,
                NativeMethods.WtsInfoClass.WTSUserName,
                out var buffer,
                out var strLen) && strLen > 0)
            {
                name = Marshal.PtrToStringUni(buffer);
                NativeMethods.WTSFreeMemory(buffer);
            }

            var domain = "";
            if (NativeMethods.WTSQuerySessionInformationW(IntPtr.Zero,
                sessionId, NativeMethods.WtsInfoClass.WTSDomainName,
                out buffer,
                out strLen) && strLen > 0)
            {
                domain = Marshal.PtrToStringUni(buffer);
                NativeMethods.WTSFreeMemory(buffer);
            }

            if (!string.IsNullOrEmpty(name))
            {
                // An empty domain falls back to the bare name; Translate throws when the account
                // cannot be mapped, which TryGetLoggedInUserSid catches.
                var account = !string.IsNullOrEmpty(domain) ? new NTAccount(domain, name) : new NTAccount(name);
                var sid = (SecurityIdentifier)account.Translate(typeof(SecurityIdentifier));
                return sid.ToString();
            }

            // An empty string, not an exception, signals that the session reported no user name.
            return string.Empty;
        }

        public static bool TryGetLoggedInUserSid(out string sid)
        {
            sid = "";
            try
            {
                sid = GetLoggedInUserSid();
                return true;
            }
            catch (Exception ex)
            {
                _logger.Error(ex);
                return false;
            }
        }

        /// <summary>
        /// Returns true when the token's elevation type is Limited or Full, which Windows reports
        /// only for a token with a linked UAC counterpart; a failed query leaves the type at
        /// Default and gives false.
        /// </summary>
        public static bool HasCurrentUserSplitToken()
        {
            var tokenType = NativeMethods.TOKEN_ELEVATION_TYPE.TokenElevationTypeDefault;
            // The elevation type is a 32-bit enum value, so an int-sized buffer holds it.
            var tokenInfLength = (uint)Marshal.SizeOf(typeof(int));
            var hTokenInfLength = Marshal.AllocHGlobal((int)tokenInfLength);
            var windowsIdentity = WindowsIdentity.GetCurrent();
            var token = windowsIdentity.Token;
            try
            {
                var result = NativeMethods.GetTokenInformation(
                    token, 
                    NativeMethods.TOKEN_INFORMATION_CLASS.TokenElevationType, 
                    hTokenInfLength, 
                    tokenInfLength, 
                    out tokenInfLength);

                if (result)
                {
                    tokenType = (NativeMethods.TOKEN_ELEVATION_TYPE)Marshal.ReadInt32(hTokenInfLength);
                }
                else
                {
                    _logger.Warn($"Failed to get token information. LastError={Marshal.GetLastWin32Error()}");
                }
            }
            finally
            {
                Marshal.FreeHGlobal(hTokenInfLength);
            }
            return tokenType != NativeMethods.TOKEN_ELEVATION_TYPE.TokenElevationTypeDefault;
        }
    }
}

/*
 * Converts between SecureString and plain string; null maps to null in both directions.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security;

namespace JalviBex.Tools.OneClient.ConnectionChecker
{
    static class SecureStringExtensions
    {
        public static string Decrypt(this SecureString value)
        {
            if (value == null)
            {
                return null;
            }

            // The unmanaged BSTR copy is zeroed and freed in finally, even when building the
            // managed string throws.
            IntPtr p_val = Marshal.SecureStringToBSTR(value);
            try
            {
                return Marshal.PtrToStringBSTR(p_val);
            }
            finally
            {
                Marshal.ZeroFreeBSTR(p_val);
            }
        }

        public static SecureString Encrypt(this string value)
        {
            if (value == null)
            {
                return null;
            }

            // Builds the SecureString one character at a time; an empty string gives an empty
            // SecureString.
            return value.Aggregate(new SecureString(), (ss, c) => { ss.AppendChar(c); return ss; });
        }
    }
}

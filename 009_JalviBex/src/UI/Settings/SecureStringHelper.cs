using System;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security;

namespace JalviBex.UI.Settings
{
    public static class SecureStringHelper
    {
        /// <summary>
        /// Transform SecreString into plain text  
        /// </summary>
        public static string Decrypt(this SecureString value)
        {
            var valuePtr = IntPtr.Zero;
            try
            {
                // The unmanaged BSTR copy is zeroed and freed in finally. The returned managed
                // string still holds the plain text.
                valuePtr = Marshal.SecureStringToBSTR(value);
                return Marshal.PtrToStringBSTR(valuePtr);
            }
            finally
            {
                Marshal.ZeroFreeBSTR(valuePtr);
            }
        }

        /// <summary>
        /// Transform from plain text to SecureString.
        /// </summary>
        public static SecureString Encrypt(this string value)
        {
            // Characters are appended one at a time. The SecureString is not made read-only, and
            // the caller owns and disposes it.
            return value.Aggregate(new SecureString(), (ss, c) =>
            {
                ss.AppendChar(c);
                return ss;
            });
        }

        /// <summary>
        /// Check if the value is null or is a string with length == 0.
        /// </summary>
        public static bool IsNullOrEmpty(this SecureString value)
        {
            return (value == null || value.Length == 0);
        }
    }
}

/*
 * Extension methods that move text between plain strings and SecureString, with null and empty
 * inputs both mapping to empty results.
 */
using System.Linq;
using System.Runtime.InteropServices;
using System.Security;

namespace JalviBex.Settings.UI
{
    public static class SecureStringHelper
    {
        public static string Decrypt(this SecureString value)
        {
            if (value == null)
            {
                return "";
            }
            // The text is copied into an unmanaged BSTR; the finally block zeroes and frees it
            // even if reading it back throws.
            var bstr = Marshal.SecureStringToBSTR(value);
            try
            {
                return Marshal.PtrToStringBSTR(bstr);
            }
            finally
            {
                Marshal.ZeroFreeBSTR(bstr);
            }
        }

        public static SecureString Encrypt(this string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                value = "";
            }
            // Each character is appended to a new SecureString in order, so null or empty input
            // gives an empty SecureString.
            return value.Aggregate(
                new SecureString(),
                (ss, c) =>
                {
                    ss.AppendChar(c);
                    return ss;
                });
        }

        public static bool IsNullOrEmpty(this SecureString value)
        {
            return (value == null || value.Length == 0);
        }
    }
}

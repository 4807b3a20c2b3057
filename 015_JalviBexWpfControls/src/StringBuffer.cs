/*
 * Converts a SecureString into UTF-8 bytes held until disposal, wiping the intermediate character
 * copy right after encoding and the byte array on Dispose. If conversion throws, the error is
 * logged and UTF8ByteArray stays null.
 */
using System;
using System.Runtime.InteropServices;
using System.Security;
using System.Text;
using NLog;

namespace JalviBex.Wpf.Controls
{
    internal sealed class StringBuffer : IDisposable
    {
        private static readonly Logger Log = LogManager.GetCurrentClassLogger();

        public byte[] UTF8ByteArray { get; private set; }

        public StringBuffer(SecureString data)
        {
            try
            {
                var charArrayPtr = Marshal.SecureStringToBSTR(data);
                // Sized by data.Length, so exactly that many characters are copied out of the
                // BSTR.
                var charArray = new char[data.Length];

                Marshal.Copy(charArrayPtr, charArray, 0, charArray.Length);
                // The unmanaged copy is zeroed and freed as soon as its characters are in managed
                // memory.
                Marshal.ZeroFreeBSTR(charArrayPtr);

                UTF8ByteArray = Encoding.UTF8.GetBytes(charArray);

                // Overwrite data before releasing the array
                for (int i = 0; i < charArray.Length; i++)
                {
                    charArray[i] = '\0';
                }

                Array.Clear(charArray, 0, charArray.Length);
            }
            catch (Exception e)
            {
                Log.Error($"Failed to convert secure string to utf8: {e}");
            }
        }

        public void Dispose()
        {
            // Null after a failed conversion, so there is nothing to wipe.
            if (UTF8ByteArray == null)
            {
                return;
            }

            for (int i = 0; i < UTF8ByteArray.Length; i++)
            {
                UTF8ByteArray[i] = 0;
            }
            Array.Clear(UTF8ByteArray, 0, UTF8ByteArray.Length);
        }
    }
}

using System;
using System.Runtime.InteropServices;
using System.Text;

namespace JalviBex.Tools
{
    public static class MarshalExtensions
    {
        /// <summary>
        /// Converts unmanaged UTF-8 encoded string into a <see cref="String"/>. This overload reads 0x0 terminated
        /// UTF-8 string from the memory until unmanaged code believes that string ends.
        /// Note that this method copies memory, i.e. consumes extra memory.
        /// </summary>
        public static string     PtrToStringUtf8(IntPtr stringPtr)
        {
            if (stringPtr == IntPtr.Zero)
            {
                return null;
            }

            int bufferSize = 0;

            // strlen not found..
            while (Marshal.ReadByte(stringPtr, bufferSize) != 0)
            {
                ++bufferSize;
            }

            return PtrToStringUtf8(stringPtr, bufferSize);
        }

        /// <summary>
        /// Converts unmanaged UTF-8 encoded string into a <see cref="String"/>. This overload reads bufferSize
        /// bytes of memory.
        /// Note that this method copies memory, i.e. consumes extra memory.
        /// </summary>
        public static string     PtrToStringUtf8(IntPtr stringPtr, int bufferSize)
        {
            if (stringPtr == IntPtr.Zero)
            {
                return null;
            }

            var buffer = new byte[bufferSize];
            Marshal.Copy(stringPtr, buffer, 0, buffer.Length);

            return Encoding.UTF8.GetString(buffer);
        }

        /// <summary>
        /// Converts <see cref="String"/> into a UTF-8 encoded byte string named Ptr. The Memory is allocated with
        /// <see cref="Marshal.AllocHGlobal(int)"/>. Caller is responsible for releasing the memory with
        /// using  <see cref="Marshal.FreeHGlobal(IntPtr)"/> Failure to do so will cause memory leak.
        /// If input null or empty string. <see cref="IntPtr.Zero"/> is returned.
        /// </summary>
        public static IntPtr     StringToPtrUtf8(string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                return IntPtr.Zero;
            }

            var buffer = Encoding.UTF8.GetBytes(value);
            var stringPtr = Marshal.AllocHGlobal(buffer.Length + 1);
            Marshal.Copy(buffer, 0, stringPtr, buffer.Length);
            Marshal.WriteByte(stringPtr, buffer.Length, 0x0);

            return stringPtr;
        }
    }
}

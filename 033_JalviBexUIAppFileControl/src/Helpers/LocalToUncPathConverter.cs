/*
 * Converts a path on a mapped drive to its UNC form with the Windows WNetGetUniversalName call,
 * made twice. The first call passes no buffer space in order to learn the required size. The
 * second call passes a buffer of that size. Any other result code is raised as a Win32Exception.
 */
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;

namespace JalviBex.UI.AppFileControl.Helpers
{
    internal class LocalToUncPathConverter : ILocalToUncPathConverter
    {
        private const int UNIVERSAL_NAME_INFO_LEVEL = 1;
        private const int ERROR_MORE_DATA = 234;
        private const int NOERROR = 0;

        public string Convert(string localPath)
        {
            string uncPath = null;
            var handle = IntPtr.Zero;

            try
            {
                var returnCode = 0;

                var result = NativeMethods.WNetGetUniversalName(localPath, UNIVERSAL_NAME_INFO_LEVEL, (IntPtr)IntPtr.Size,
                    ref returnCode);
                if (result != ERROR_MORE_DATA)
                {
                    throw new Win32Exception(result);
                }

                handle = Marshal.AllocCoTaskMem(returnCode);

                result = NativeMethods.WNetGetUniversalName(localPath, UNIVERSAL_NAME_INFO_LEVEL, handle, ref returnCode);
                if (result != NOERROR)
                {
                    throw new Win32Exception(result);
                }

                // The buffer begins with a pointer to the universal name string. That string is
                // read and then cut at its first null character.
                uncPath = Marshal.PtrToStringAuto(Marshal.ReadIntPtr(handle), returnCode);
                // remove null termination from the string.
                uncPath = uncPath.Substring(0, uncPath.IndexOf('\0'));
            }
            finally
            {
                Marshal.FreeCoTaskMem(handle);
            }

            return uncPath;
        }
    }
}

/*
 * Copies a native UTF-16 string that was allocated with the COM task allocator into a managed
 * string, then frees the native buffer.
 */
using System;
using System.Runtime.InteropServices;

namespace JalviBex.UI.Settings
{
    class CoTaskMem
    {
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Interoperability", "CA1402:AvoidNamespacesWithFewTypes", Justification = "MSDN COM example-related class.")]
        public static string LPWStrToString(IntPtr lpwstr)
        {
            string str = Marshal.PtrToStringUni(lpwstr);
            // The buffer is released here, so the caller must not use or free the pointer after
            // this call.
            Marshal.FreeCoTaskMem(lpwstr);
            return str;
        }
    }
}

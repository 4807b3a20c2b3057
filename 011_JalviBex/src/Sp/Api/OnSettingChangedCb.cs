/*
 * Settings-change callback signature. The handle and user data remain raw pointers, while the JSON
 * is marshalled from an ANSI string.
 */
using System;
using System.Runtime.InteropServices;

namespace JalviBex.Sp.Api
{
    [UnmanagedFunctionPointer(CallingConvention.StdCall, CharSet = CharSet.Ansi)]
    public delegate void OnSettingChangedCb(
        IntPtr handle,
        IntPtr userData,
        [MarshalAs(UnmanagedType.LPStr)] string jsonData); // String
}

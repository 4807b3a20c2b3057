/*
 * Alert callback signature: the handle is a raw IntPtr, the JSON metadata arrives as an ANSI
 * string, and the extra buffer arrives as a pointer plus a byte length.
 */
using System;
using System.Runtime.InteropServices;

namespace JalviBex.Sp.Api
{
    [UnmanagedFunctionPointer(CallingConvention.StdCall, CharSet = CharSet.Ansi)]
    public delegate void OnOasAlertCb(
        IntPtr handle,
        [MarshalAs(UnmanagedType.LPStr)] string jsonMeta, // String
        IntPtr userData,
        IntPtr extraData,
        uint extraDataSize);
}

/*
 * Per-task event callback signature. notifId is passed as a plain number, the JSON metadata
 * arrives as ANSI text, and the extra buffer arrives as a pointer plus a byte length.
 */
using System;
using System.Runtime.InteropServices;

namespace JalviBex.Sp.Api
{
    [UnmanagedFunctionPointer(CallingConvention.StdCall, CharSet = CharSet.Ansi)]
    public delegate void OnTaskEventCb(
        FsSpHandle handle,
        uint taskId,
        uint notifId,
        [MarshalAs(UnmanagedType.LPStr)] string jsonMeta, //  String 
        IntPtr userData,
        IntPtr extraData,
        uint extraDataSize);
}

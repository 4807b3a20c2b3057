/*
 * Task completion callback signature: the task id, the user data pointer, an
 * FsSpTaskCompletionStatus outcome, and JSON metadata read as an ANSI string.
 */
using System;
using System.Runtime.InteropServices;

namespace JalviBex.Sp.Api
{
    [UnmanagedFunctionPointer(CallingConvention.StdCall, CharSet = CharSet.Ansi)]
    public delegate void OnTaskCompletedCb(
        FsSpHandle handle,
        uint taskId,
        IntPtr userData,
        FsSpTaskCompletionStatus status,
        [MarshalAs(UnmanagedType.LPStr)] string jsonMeta);
}

/*
 * Callback signature that receives the context handle, the accepted task id and the user data
 * pointer.
 */
using System;
using System.Runtime.InteropServices;

namespace JalviBex.Sp.Api
{
    [UnmanagedFunctionPointer(CallingConvention.StdCall)]
    public delegate void OnTaskAcceptedCb(
        FsSpHandle handle,
        uint taskId,
        IntPtr userData);
}

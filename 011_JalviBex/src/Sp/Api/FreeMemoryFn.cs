/*
 * Native signature that releases a pointer, given together with the context handle.
 */
using System;
using System.Runtime.InteropServices;

namespace JalviBex.Sp.Api
{
    [UnmanagedFunctionPointer(CallingConvention.StdCall)]
    public delegate void FreeMemoryFn(
        FsSpHandle handle,
        IntPtr ptr);
}

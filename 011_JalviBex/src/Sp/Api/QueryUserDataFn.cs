/*
 * Returns the user data pointer associated with the given context handle.
 */
using System;
using System.Runtime.InteropServices;

namespace JalviBex.Sp.Api
{
    [UnmanagedFunctionPointer(CallingConvention.StdCall)]
    public delegate IntPtr QueryUserDataFn(
        [In] FsSpHandle handle);
}

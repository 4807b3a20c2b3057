/*
 * Context initialization signature: the parameters go in by reference, and the new handle comes
 * back through an out parameter.
 */
using System.Runtime.InteropServices;

namespace JalviBex.Sp.Api
{
    [UnmanagedFunctionPointer(CallingConvention.StdCall)]
    public delegate FsSpStatus InitializeScanningPlatformContextFn(
        ref FsSpInitParams initParams,
        out FsSpHandle handle
    );
}

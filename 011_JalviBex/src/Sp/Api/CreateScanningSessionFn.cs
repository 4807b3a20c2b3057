/*
 * Native signature that creates a scanning session from the context handle and parameters passed
 * by reference.
 */
using System.Runtime.InteropServices;

namespace JalviBex.Sp.Api
{
    [UnmanagedFunctionPointer(CallingConvention.StdCall, CharSet = CharSet.Ansi)]
    public delegate FsSpStatus CreateScanningSessionFn(
        FsSpHandle handle,
        ref FsSpCreateScanningSessionParams parameters);
}

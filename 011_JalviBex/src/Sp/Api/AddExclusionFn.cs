/*
 * Native add-exclusion signature that takes the context handle and a UTF-16 path.
 */
using System.Runtime.InteropServices;

namespace JalviBex.Sp.Api
{
    [UnmanagedFunctionPointer(CallingConvention.StdCall, CharSet = CharSet.Unicode)]
    public delegate FsSpStatus AddExclusionFn(FsSpHandle handle, string path);
}

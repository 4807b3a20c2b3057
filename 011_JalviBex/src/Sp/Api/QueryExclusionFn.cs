/*
 * Exclusion query signature: a UTF-16 path goes in, and the result comes back through an out bool
 * marshalled as a 4-byte BOOL.
 */
using System.Runtime.InteropServices;

namespace JalviBex.Sp.Api
{
    [UnmanagedFunctionPointer(CallingConvention.StdCall, CharSet = CharSet.Unicode)]
    public delegate FsSpStatus QueryExclusionFn(
        FsSpHandle handle, 
        string path, 
        out bool isExcluded);
}

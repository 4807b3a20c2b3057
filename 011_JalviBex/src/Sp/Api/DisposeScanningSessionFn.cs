/*
 * Native session-disposal signature. The key string is marshalled as an ANSI char pointer.
 */
using System.Runtime.InteropServices;

namespace JalviBex.Sp.Api
{
    [UnmanagedFunctionPointer(CallingConvention.StdCall, CharSet = CharSet.Ansi)]
    public delegate void DisposeScanningSessionFn(
        FsSpHandle handle,
        [MarshalAs(UnmanagedType.LPStr)] string key);
}

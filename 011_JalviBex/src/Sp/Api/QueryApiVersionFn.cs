/*
 * Parameterless native call that returns the API version as an unsigned integer.
 */
using System.Runtime.InteropServices;

namespace JalviBex.Sp.Api
{
    [UnmanagedFunctionPointer(CallingConvention.StdCall)]
    public delegate uint QueryApiVersionFn();
}

/*
 * Connection callback signature that receives the context handle as its only argument.
 */
using System.Runtime.InteropServices;

namespace JalviBex.Sp.Api
{
    [UnmanagedFunctionPointer(CallingConvention.StdCall)]
    public delegate void OnConnectCb([In] FsSpHandle handle);
}

/*
 * Disconnection callback signature, with the same shape as OnConnectCb: a single handle argument.
 */
using System.Runtime.InteropServices;

namespace JalviBex.Sp.Api
{
    [UnmanagedFunctionPointer(CallingConvention.StdCall)]
    public delegate void OnDisconnectCb([In] FsSpHandle handle);
}

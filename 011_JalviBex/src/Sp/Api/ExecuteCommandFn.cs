/*
 * Signature for ExecuteCommand with FsSpLaunchTaskParams passed by ref, which matches the data
 * type FsSpCtrlId lists for LaunchNewTask. The id and the size are passed as 4-byte unsigned
 * values.
 */
using System;
using System.Runtime.InteropServices;

namespace JalviBex.Sp.Api
{
    [UnmanagedFunctionPointer(CallingConvention.StdCall)]
    public delegate FsSpStatus ExecuteCommandFn(
        FsSpHandle handle,
        [MarshalAs(UnmanagedType.U4)]FsSpCtrlId ctrlId,
        ref FsSpLaunchTaskParams data, // Var-Type
        [MarshalAs(UnmanagedType.U4)]uint dataSize);
}

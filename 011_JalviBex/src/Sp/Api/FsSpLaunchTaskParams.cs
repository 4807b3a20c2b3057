using System;
using System.Runtime.InteropServices;

namespace JalviBex.Sp.Api
{
    /// <summary>
    /// Payload for LaunchNewTask. ExtraData and ExtraDataSize travel together, and both are zero
    /// when no extra buffer is sent.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct FsSpLaunchTaskParams
    {
        // goes first
        public uint StructSize; // FSSP_U32

        // json string which describes the task
        public string JsonString;

        // Any extra buffer (text, picture, etc)  (If unused, pass 0/null)
        public IntPtr ExtraData;

        // Size of the extra buffer data  (If unused, pass 0/null)
        public uint ExtraDataSize;

        // user data which will be returned on the task callback
        public IntPtr UserData;
    }
}

using System;
using System.Runtime.InteropServices;

namespace JalviBex.Sp.Api
{
    /// <summary>
    /// The delegate marshals as a function pointer. Keep it referenced while setting-change
    /// notifications can arrive.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct FsSpCmdSettingsChangedCallbacks
    {
        // goes first

        public uint StructSize; // FSSP_U32

        // Settings have changed notification callback
        public OnSettingChangedCb OnSettingChanged;

        public IntPtr UserData;
    }
}

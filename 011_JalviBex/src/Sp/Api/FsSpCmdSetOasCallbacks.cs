/*
 * OAS callback command data: the size field, an alert callback that is marshalled as a function
 * pointer, then a user data pointer.
 */
using System;
using System.Runtime.InteropServices;

namespace JalviBex.Sp.Api
{
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct FsSpCmdSetOasCallbacks
    {
        // goes first
        public uint StructSize; // FSSP_U32

        // Alert callback
        public OnOasAlertCb OnAlertNotification;

        public IntPtr UserData;
    }
}

/*
 * Command data for a settings subscription change: the size field first, then the JSON marshalled
 * as a string.
 */
using System.Runtime.InteropServices;

namespace JalviBex.Sp.Api
{
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct FsSpCmdChangeSettingsSubscription
    {
        // goes first
        public uint StructSize; // FSSP_U32

        public string Json;
    }
}

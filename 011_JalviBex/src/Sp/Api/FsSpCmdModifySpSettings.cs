/*
 * Command data for modifying settings: the size field, followed by the JSON text marshalled as a
 * string.
 */
using System.Runtime.InteropServices;

namespace JalviBex.Sp.Api
{
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct FsSpCmdModifySpSettings
    {
        // goes first
        public uint StructSize; // FSSP_U32

        public string Json;
    }
}

/*
 * Query command data with input and output JSON strings following the size field, packed without
 * padding.
 */
using System.Runtime.InteropServices;

namespace JalviBex.Sp.Api
{
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct FsSpCmdQueryInformation
    {
        // goes first
        public uint StructSize; // FSSP_U32

        public string JsonInput;
        public string JsonOutput;
    }
}

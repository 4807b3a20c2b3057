/*
 * Update-information query data with the same layout: the size field, then input and output JSON
 * strings.
 */
using System.Runtime.InteropServices;

namespace JalviBex.Sp.Api
{
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct FsSpCmdQueryUpdateInformation
    {
        // goes first
        public uint StructSize; // FSSP_U32

        public string JsonInput;
        public string JsonOutput;
    }
}

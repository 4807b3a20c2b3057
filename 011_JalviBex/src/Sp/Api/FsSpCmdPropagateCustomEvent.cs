/*
 * Custom event command data: a JSON input string plus a binary buffer pointer and its byte length,
 * packed without padding.
 */
using System;
using System.Runtime.InteropServices;

namespace JalviBex.Sp.Api
{
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct FsSpCmdPropagateCustomEvent
    {
        // goes first
        public uint StructSize; // FSSP_U32

        public string JsonInput;
        public IntPtr BlobData;
        public uint BlobDataSize;
    }
}

/*
 * Session creation parameters: the size field first, then the key string, then the three task
 * callbacks stored inline.
 */
using System.Runtime.InteropServices;

namespace JalviBex.Sp.Api
{
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct FsSpCreateScanningSessionParams
    {
        // goes first
        public uint StructSize; // FSSP_U32

        public string StrKey;
        public FsSpScanningSessionCallbacks Callbacks;
    }
}

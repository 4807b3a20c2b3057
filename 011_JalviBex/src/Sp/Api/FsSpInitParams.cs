using System;
using System.Runtime.InteropServices;

namespace JalviBex.Sp.Api
{
    /// <summary>
    /// StructSize must stay first and hold the marshalled size. StrInitParams marshals as an ANSI
    /// string pointer, and the callbacks are stored inline.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct FsSpInitParams
    {
        // goes first
        public uint StructSize; //  FSSP_U32       StructSize;

        // in json
        public uint ApiVersion; //  FSSP_U32       ApiVersion;

        // Custom parameters
        public string StrInitParams; //                   FSSP_String    Params;

        // User data pointer will be returned by the FSSP_QueryUserData call
        public IntPtr UserData;

        // Function pointers to callbacks.
        public FsSpInitCallbacks Callbacks;
    }
}

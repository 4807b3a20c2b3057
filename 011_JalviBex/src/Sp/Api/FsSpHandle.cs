/*
 * Wraps the native context handle in a pointer-sized value type.
 */
using System;

namespace JalviBex.Sp.Api
{
    public struct FsSpHandle
    {
        public IntPtr Unused;
    }
}

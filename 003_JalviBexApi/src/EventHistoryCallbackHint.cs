/*
 * Bit flags telling a history callback what changed; values may be combined.
 */
using System;

namespace JalviBex.Api
{
    [Flags]
    public enum EventHistoryCallbackHint : uint
    {
        Added     = 1 << 0,
        Updated   = 1 << 1,
        DeleteAll = 1 << 2,
    }
}

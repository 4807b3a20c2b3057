/*
 * Expiration filter flags; None is zero and the other two combine.
 */
using System;

namespace JalviBex.Api
{
    [Flags]
    public enum FilterExpirationCondition
    {
        None = 0x0,
        NoExpiration = 0x1,
        NotExpired = 0x2
    }
}

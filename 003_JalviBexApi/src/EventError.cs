/*
 * Result codes for event API operations; Success is the zero, default value.
 */
using System.IO.Pipes;

namespace JalviBex.Api
{
    public enum EventError
    {
        Success,
        Generic,
        InvalidParameter,
        ServiceUnavailable,
        AccessDenied,
        InvalidId,
        TooManyColumns
    };

}

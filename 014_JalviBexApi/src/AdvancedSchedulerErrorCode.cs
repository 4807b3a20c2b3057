/*
 * Native scheduler result codes; unnumbered members follow Updated, so UnknownTask is 2 through
 * AccessDenied at 5.
 */
namespace JalviBex.Api
{
    public enum AdvancedSchedulerErrorCode
    {
        Success = 0,
        Updated = 1,
        UnknownTask,
        InvalidParameter,
        ServerUnreachable,
        AccessDenied,
        Failed = 255
    }
}

/*
 * Result codes of the update agent calls; callers treat Ok (zero) as success.
 */
namespace JalviBex.Api
{
    public enum AUAError
    {
        Ok = 0,
        Error = 1,
        NotInitialized = 2,
        InternalError = 3,
        NotAvailable = 4,
        LockError = 5,
        InvalidParameter = 6,
        BufferTooSmall = 7,
    };
}

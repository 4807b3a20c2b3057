/*
 * Status codes from native resolver calls; Exhausted makes ProxyFailed return true.
 */
namespace JalviBex.Api
{
    public enum ProxyResolverError : int
    {
        Success = 0,
        GenericFailure = 1,
        InvalidParameters = 2,
        Exhausted = 3
    }
}

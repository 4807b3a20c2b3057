/*
 * Result codes with explicit values; Success is zero, and values such as 4 are unused.
 */
namespace JalviBex.Api
{
	public enum CosmosErrorCode
	{
		Success = 0,
		GenericFailure = 1,
		InvalidParameters = 2,
		ServerUnreachable = 3,
		AccessDenied = 5,
		NotFound = 10,
		InvalidType = 11,
		NotAllowed = 12,
		SizeQuotaExceeded = 13,
		SchemaViolation = 14,
		Cancelled = 20
	}
}

/*
 * Lists uint-backed result codes, where zero is success and each other value names another
 * outcome.
 */
namespace JalviBex.Api
{
	public enum IpcNameSpaceErrorCode: uint
	{
		Success = 0,
		Failed = 1,
		Cancelled = 2,
		InvalidParameter = 3,
		AlreadyRegistered = 4,
		AccessDenied = 5,
		NoSuchChannel = 6,
		Timeout = 7,
		TooMuchData = 8,
	}
}

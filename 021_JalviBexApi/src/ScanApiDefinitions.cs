/*
 * These enums pass to and from the native library as integers, so each value is its position:
 * ScanApiError.Success is 0 and InvalidHandle is 1.
 */
namespace JalviBex.Api
{
	using System;

	public enum ScanApiScanType
	{
		Full,
		Quick,
		Folder,
		Object
	}

	public enum ScanApiCleaningAction
	{
		Empty,
		CleanAutomatically,
		DeleteAutomatically,
		RenameAutomatically,
		AskAfterScan,
		QuarantineAutomatically,
		ReportOnly
	}

	public enum ScanApiError
	{
		Success,
		InvalidHandle,
		InvalidParameter,
		InvalidConfig,
		Error,
		UnknownInfectionAction,
		CannotLoadDll,
		ReadonlyMedia,
		ReadonlyNetworkShare,
		AlreadyDeleted
	}
}

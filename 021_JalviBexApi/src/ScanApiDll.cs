/*
 * Binds the exports of the native scan library to managed delegates. The constructor has DllLoader
 * load the library, then resolves each export by its exported name into a readonly delegate field,
 * so all lookups happen up front. Callers such as QuarantineApi invoke these fields directly and
 * pass in handles that the library created. Dispose releases the loader once; QuarantineApi
 * deletes its handle before that call.
 */
namespace JalviBex.Api
{
	using System;
	using System.Runtime.InteropServices;

	using JalviBex.Utils;

	/// <summary>
	/// Representation of ScanApi DLL
	/// defines handlers for all function of the ScanAPI Dll
	/// </summary>
	internal sealed class ScanApiDll : IDisposable
	{
		/// <summary>
		/// Both names are handed to DllLoader along with loadLibrary: true. DllLoader decides which
		/// one is loaded.
		/// </summary>
		private const string DllName32 = "fs_scan_api_32.dll";
		private const string DllName64 = "fs_scan_api_64.dll";
		private readonly DllLoader _loader;
		/// <summary>
		/// Guards Dispose so the loader is disposed at most once. Because the field is volatile, a
		/// write on one thread is seen by reads on other threads.
		/// </summary>
		private volatile bool _isDisposed = false;

		/// <summary>
		/// Any exception thrown while loading or resolving leaves this constructor. QuarantineApi
		/// catches it and rethrows it as a ScanApiException with CannotLoadDll.
		/// </summary>
		public ScanApiDll()
		{
			_loader = new DllLoader(DllName32, DllName64, loadLibrary: true);

			// Each string is the exact export name looked up in the library, and the field name
			// can differ from it. For example, UpdateCleaningResults binds
			// FsScanApi_UpdateRemovalResults, and ScanOnlyKnownFilesTypes binds
			// FsScanApi_ScanOnlyKnownFileTypes.
			CreateHandle = _loader.ResolveFunction<CreateHandlePtr>("FsScanApi_CreateHandle");
			DeleteHandle = _loader.ResolveFunction<DeleteHandlePtr>("FsScanApi_DeleteHandle");
			StartScan = _loader.ResolveFunction<StartScanPtr>("FsScanApi_StartScan");
			AbortScan = _loader.ResolveFunction<AbortScanPtr>("FsScanApi_AbortScan");
			// CreateConfigHandle returns the new handle directly, with no status code.
			CreateConfigHandle = _loader.ResolveFunction<CreateConfigHandlePtr>("FsScanApi_CreateConfigHandle");
			DeleteConfigHandle = _loader.ResolveFunction<DeleteConfigHandlePtr>("FsScanApi_DeleteConfigHandle");
			ScanOnlyKnownFilesTypes = _loader.ResolveFunction<ScanOnlyKnownFilesTypesPtr>("FsScanApi_ScanOnlyKnownFileTypes");
			ScanInsideCompressedFiles = _loader.ResolveFunction<ScanInsideCompressedFilesPtr>("FsScanApi_ScanInsideCompressedFiles");
			EnableHighPriorityScanning = _loader.ResolveFunction<EnableHighPriorityScanningPtr>("FsScanApi_EnableHighPriorityScanning");
			SetIncludedExtensions = _loader.ResolveFunction<SetIncludedExtensionsPtr>("FsScanApi_SetIncludedExtensions");
			SetExcludedExtensions = _loader.ResolveFunction<SetExcludedExtensionsPtr>("FsScanApi_SetExcludedExtensions");
			SetActionOnInfection = _loader.ResolveFunction<SetActionOnInfectionPtr>("FsScanApi_SetActionOnInfection");
			SetScanType = _loader.ResolveFunction<SetScanTypePtr>("FsScanApi_SetScanType");
			SetFolderToScan = _loader.ResolveFunction<SetFolderToScanPtr>("FsScanApi_SetFolderToScan");
			SetUnscannedFilesInReportLimit = _loader.ResolveFunction<SetUnscannedFilesInReportLimitPtr>("FsScanApi_SetUnscannedFilesInReportLimit");
			RemoveInfections = _loader.ResolveFunction<RemoveInfectionsPtr>("FsScanApi_RemoveInfections");
			UpdateCleaningResults = _loader.ResolveFunction<UpdateCleaningResultsPtr>("FsScanApi_UpdateRemovalResults");
			GetScanningReport = _loader.ResolveFunction<GetScanningReportPtr>("FsScanApi_GetScanningReport");
			FreeString = _loader.ResolveFunction<FreeStringPtr>("FsScanApi_FreeString");
			CreateQuarantineHandle = _loader.ResolveFunction<CreateQuarantineHandlePtr>("FsScanApi_CreateQuarantineHandle");
			DeleteQuarantineHandle = _loader.ResolveFunction<DeleteQuarantineHandlePtr>("FsScanApi_DeleteQuarantineHandle");
			ListQuarantineItems = _loader.ResolveFunction<ListQuarantineItemsPtr>("FsScanApi_ListQuarantineItems");
			// The plain and Ex listing exports share one delegate type because their signatures
			// match, and so do the two free exports. QuarantineApi.ListItems uses only the Ex
			// pair, releasing the items from ListQuarantineItemsEx with FreeQuarantineItemsEx.
			ListQuarantineItemsEx = _loader.ResolveFunction<ListQuarantineItemsPtr>("FsScanApi_ListQuarantineItemsEx");
			FreeQuarantineItems = _loader.ResolveFunction<FreeQuarantineItemsPtr>("FsScanApi_FreeQuarantineItems");
			FreeQuarantineItemsEx = _loader.ResolveFunction<FreeQuarantineItemsPtr>("FsScanApi_FreeQuarantineItemsEx");
			DeleteQuarantineItem = _loader.ResolveFunction<DeleteQuarantineItemPtr>("FsScanApi_DeleteQuarantineItem");
			RestoreQuarantineItem = _loader.ResolveFunction<RestoreQuarantineItemPtr>("FsScanApi_RestoreQuarantineItem");
			SubmitQuarantineItem = _loader.ResolveFunction<SubmitQuarantineItemPtr>("FsScanApi_SubmitQuarantineItem");
			// Takes the out pointer from SubmitQuarantineItem.
			FreeSubmissionResult = _loader.ResolveFunction<FreeSubmissionResultPtr>("FsScanApi_FreeSubmissionResult");
			SetObjectHandle = _loader.ResolveFunction<SetObjectHandlePtr>("FsScanApi_SetObjectHandle");
			SetObjectSize = _loader.ResolveFunction<SetObjectSizePtr>("FsScanApi_SetObjectSize");
			SetArchiveMaxNestedDepth = _loader.ResolveFunction<SetArchiveMaxNestedDepthPtr>("FsScanApi_SetArchiveMaxNestedDepth");
			SetProgressInterval = _loader.ResolveFunction<SetProgressIntervalPtr>("FsScanApi_SetProgressInterval");
			SetApplicationName = _loader.ResolveFunction<SetApplicationNamePtr>("FsScanApi_SetApplicationName");
			SetSourceName = _loader.ResolveFunction<SetSourceNamePtr>("FsScanApi_SetSourceName");
			SetObjectName = _loader.ResolveFunction<SetObjectNamePtr>("FsScanApi_SetObjectName");
			EnableVirusScanning = _loader.ResolveFunction<EnableVirusScanningPtr>("FsScanApi_EnableVirusScanning");
			EnableSpywareScanning = _loader.ResolveFunction<EnableSpywareScanningPtr>("FsScanApi_EnableSpywareScanning");
			EnableRiskwareScanning = _loader.ResolveFunction<EnableRiskwareScanningPtr>("FsScanApi_EnableRiskwareScanning");
			SetInfectionCallbackLimit = _loader.ResolveFunction<SetInfectionCallbackLimitPtr>("FsScanApi_SetInfectionCallbackLimit");
			// These two quarantine exports report through their own return value instead of a
			// ScanApiError.
			GetQuarantineItemSize = _loader.ResolveFunction<GetQuarantineItemSizePtr>("FsScanApi_GetQuarantineItemSize");
			ExtractQuarantineItemToMmf = _loader.ResolveFunction<ExtractQuarantineItemToMmfPtr>("FsScanApi_ExtractQuarantineItemToMmf");
			// ResetKarmaCache takes only a namespace string, so it needs no handle from
			// CreateHandle or CreateQuarantineHandle.
			ResetKarmaCache = _loader.ResolveFunction<ResetKarmaCachePtr>("FsScanApi_ResetKarmaCache");
		}

		/// <summary>
		/// QuarantineApi.Dispose calls DeleteQuarantineHandle before this, while the loader still
		/// holds the library. A second call returns at the flag check.
		/// </summary>
		public void Dispose()
		{
			if (_isDisposed)
			{
				return;
			}

			_isDisposed = true;
			_loader.Dispose();
		}

		/// <summary>
		/// Every delegate here is marked StdCall, so the marshaller uses that convention when it
		/// invokes a resolved pointer. Integers and enums are passed by value as their underlying
		/// types.
		/// </summary>
		[UnmanagedFunctionPointer(CallingConvention.StdCall)]
		public delegate ScanApiError AbortScanPtr(IntPtr handle);

		/// <summary>
		/// Called from native code. isConnected is read as a 4-byte Win32 BOOL, where any nonzero
		/// value is true. context is the value given when the handle was created, which is
		/// IntPtr.Zero from QuarantineApi.
		/// </summary>
		[UnmanagedFunctionPointer(CallingConvention.StdCall)]
		public delegate void ConnectionStateChangedCallback(
			[MarshalAs(UnmanagedType.Bool)] bool isConnected,
			IntPtr context);

		[UnmanagedFunctionPointer(CallingConvention.StdCall)]
		public delegate IntPtr CreateConfigHandlePtr();

		/// <summary>
		/// Unlike CreateQuarantineHandle, this returns the handle and reports its status through
		/// the ref error parameter, so a caller has to check both. It takes a progress callback and
		/// a connection callback that share one context value.
		/// </summary>
		[UnmanagedFunctionPointer(CallingConvention.StdCall, CharSet = CharSet.Unicode)]
		public delegate IntPtr CreateHandlePtr(
			[MarshalAs(UnmanagedType.LPWStr)] string nameSpace,
			ref ScanApiError error,
			ProgressCallback progressCallback,
			ConnectionStateChangedCallback connectionCallback,
			IntPtr context);

		/// <summary>
		/// Returns a status and hands the handle out. QuarantineApi treats a zero handle as a
		/// failure even when the status is Success.
		/// </summary>
		[UnmanagedFunctionPointer(CallingConvention.StdCall, CharSet = CharSet.Unicode)]
		public delegate ScanApiError CreateQuarantineHandlePtr(
			[MarshalAs(UnmanagedType.LPWStr)] string nameSpace,
			out IntPtr handle,
			ConnectionStateChangedCallback callback,
			IntPtr context);

		[UnmanagedFunctionPointer(CallingConvention.StdCall)]
		public delegate ScanApiError DeleteConfigHandlePtr(IntPtr handle);

		/// <summary>
		/// DeleteHandle returns nothing, while DeleteQuarantineHandle and DeleteConfigHandle each
		/// return a ScanApiError.
		/// </summary>
		[UnmanagedFunctionPointer(CallingConvention.StdCall)]
		public delegate void DeleteHandlePtr(IntPtr handle);

		[UnmanagedFunctionPointer(CallingConvention.StdCall)]
		public delegate ScanApiError DeleteQuarantineHandlePtr(IntPtr handle);

		[UnmanagedFunctionPointer(CallingConvention.StdCall)]
		public delegate ScanApiError DeleteQuarantineItemPtr(IntPtr handle, int id);

		[UnmanagedFunctionPointer(CallingConvention.StdCall)]
		public delegate ScanApiError EnableHighPriorityScanningPtr(IntPtr handle, [MarshalAs(UnmanagedType.Bool)] bool enable);

		[UnmanagedFunctionPointer(CallingConvention.StdCall)]
		public delegate ScanApiError EnableRiskwareScanningPtr(IntPtr handle, [MarshalAs(UnmanagedType.Bool)] bool enable);

		[UnmanagedFunctionPointer(CallingConvention.StdCall)]
		public delegate ScanApiError EnableSpywareScanningPtr(IntPtr handle, [MarshalAs(UnmanagedType.Bool)] bool enable);

		[UnmanagedFunctionPointer(CallingConvention.StdCall)]
		public delegate ScanApiError EnableVirusScanningPtr(IntPtr handle, [MarshalAs(UnmanagedType.Bool)] bool enable);

		/// <summary>
		/// The status comes back as an int and maps by declaration order, so 0 is Ok and 1 is
		/// Failed. objectHandle and objectSize are 32-bit here, while SetObjectHandle and
		/// SetObjectSize take 64-bit values.
		/// </summary>
		[UnmanagedFunctionPointer(CallingConvention.StdCall)]
		public delegate ExtractQuarantineItemStatus ExtractQuarantineItemToMmfPtr(IntPtr handle, uint id, uint objectHandle, uint objectSize, int subitemIndex);

		[UnmanagedFunctionPointer(CallingConvention.StdCall)]
		public delegate ScanApiError FreeQuarantineItemsExPtr(IntPtr items, uint itemCount);

		[UnmanagedFunctionPointer(CallingConvention.StdCall)]
		public delegate ScanApiError FreeQuarantineItemsPtr(IntPtr items, uint itemCount);

		[UnmanagedFunctionPointer(CallingConvention.StdCall)]
		public delegate void FreeStringPtr(IntPtr str);

		[UnmanagedFunctionPointer(CallingConvention.StdCall)]
		public delegate ScanApiError FreeSubmissionResultPtr(IntPtr result);

		/// <summary>
		/// Returns the size itself, with no separate status.
		/// </summary>
		[UnmanagedFunctionPointer(CallingConvention.StdCall)]
		public delegate UInt32 GetQuarantineItemSizePtr(IntPtr handle, uint id, int subitemIndex);

		/// <summary>
		/// Both reports come back as raw IntPtr, so the marshaller neither converts nor frees them.
		/// Reading them is left to the caller, and FreeString takes a pointer of this kind.
		/// </summary>
		[UnmanagedFunctionPointer(CallingConvention.StdCall)]
		public delegate ScanApiError GetScanningReportPtr(IntPtr Handle, out IntPtr htmlReportPath, out IntPtr jsonReport);

		[UnmanagedFunctionPointer(CallingConvention.StdCall)]
		public delegate ScanApiError ListQuarantineItemsExPtr(IntPtr handle, out IntPtr items, out uint itemCount);

		[UnmanagedFunctionPointer(CallingConvention.StdCall)]
		public delegate ScanApiError ListQuarantineItemsPtr(IntPtr handle, out IntPtr items, out uint itemCount);

		/// <summary>
		/// The native side passes event text as UTF-8, which is converted to a managed string for
		/// the call. dataSize arrives next to it as a pointer-sized unsigned count.
		/// </summary>
		[UnmanagedFunctionPointer(CallingConvention.StdCall)]
		public delegate void ProgressCallback(ScanProgressEventType eventType,
			[MarshalAs(UnmanagedType.LPUTF8Str)] string data, UIntPtr dataSize, IntPtr context);

		/// <summary>
		/// The JSON text is sent as a UTF-8 string with an explicit pointer-sized length argument.
		/// UpdateCleaningResultsPtr has the same shape.
		/// </summary>
		[UnmanagedFunctionPointer(CallingConvention.StdCall)]
		public delegate ScanApiError RemoveInfectionsPtr(
			IntPtr handle,
			[MarshalAs(UnmanagedType.LPUTF8Str)] string infections,
			UIntPtr infectionsSize);

		[UnmanagedFunctionPointer(CallingConvention.StdCall, CharSet = CharSet.Unicode)]
		public delegate ScanApiError ResetKarmaCachePtr(string ns);

		[UnmanagedFunctionPointer(CallingConvention.StdCall)]
		public delegate ScanApiError RestoreQuarantineItemPtr(IntPtr handle, int id, int typeSPApi);

		[UnmanagedFunctionPointer(CallingConvention.StdCall)]
		public delegate ScanApiError ScanInsideCompressedFilesPtr(IntPtr handle, [MarshalAs(UnmanagedType.Bool)] bool enable);

		[UnmanagedFunctionPointer(CallingConvention.StdCall)]
		public delegate ScanApiError ScanOnlyKnownFilesTypesPtr(IntPtr handle, [MarshalAs(UnmanagedType.Bool)] bool enable);

		/// <summary>
		/// The action is passed as its int value, which follows declaration order in
		/// ScanApiCleaningAction: Empty is 0, CleanAutomatically is 1 and ReportOnly is 6.
		/// </summary>
		[UnmanagedFunctionPointer(CallingConvention.StdCall)]
		public delegate ScanApiError SetActionOnInfectionPtr(IntPtr handle, ScanApiCleaningAction action);

		/// <summary>
		/// With CharSet.Unicode and no MarshalAs, the string is sent as a null-terminated UTF-16
		/// pointer. This holds for every Unicode-marked delegate here that lacks MarshalAs.
		/// </summary>
		[UnmanagedFunctionPointer(CallingConvention.StdCall, CharSet = CharSet.Unicode)]
		public delegate ScanApiError SetApplicationNamePtr(IntPtr handle, string applicationName);

		[UnmanagedFunctionPointer(CallingConvention.StdCall)]
		public delegate ScanApiError SetArchiveMaxNestedDepthPtr(IntPtr handle, uint archiveMaxNestedDepth);

		[UnmanagedFunctionPointer(CallingConvention.StdCall, CharSet = CharSet.Unicode)]
		public delegate ScanApiError SetExcludedExtensionsPtr(IntPtr handle, string extensions);

		[UnmanagedFunctionPointer(CallingConvention.StdCall, CharSet = CharSet.Unicode)]
		public delegate ScanApiError SetFolderToScanPtr(IntPtr handle, string folder);

		[UnmanagedFunctionPointer(CallingConvention.StdCall, CharSet = CharSet.Unicode)]
		public delegate ScanApiError SetIncludedExtensionsPtr(IntPtr handle, string extensions);

		[UnmanagedFunctionPointer(CallingConvention.StdCall)]
		public delegate ScanApiError SetInfectionCallbackLimitPtr(IntPtr handle, uint limit);

		/// <summary>
		/// SetObjectHandle and SetObjectSize take 64-bit values.
		/// </summary>
		[UnmanagedFunctionPointer(CallingConvention.StdCall)]
		public delegate ScanApiError SetObjectHandlePtr(IntPtr handle, UInt64 objectHandle);

		[UnmanagedFunctionPointer(CallingConvention.StdCall, CharSet = CharSet.Unicode)]
		public delegate ScanApiError SetObjectNamePtr(IntPtr handle, string objectName);

		[UnmanagedFunctionPointer(CallingConvention.StdCall)]
		public delegate ScanApiError SetObjectSizePtr(IntPtr handle, ulong objectSize);

		[UnmanagedFunctionPointer(CallingConvention.StdCall)]
		public delegate ScanApiError SetProgressIntervalPtr(IntPtr handle, uint progressIntervalMs);

		/// <summary>
		/// The scan type is passed as its int value: Full is 0, Quick 1, Folder 2 and Object 3.
		/// </summary>
		[UnmanagedFunctionPointer(CallingConvention.StdCall)]
		public delegate ScanApiError SetScanTypePtr(IntPtr handle, ScanApiScanType scanType);

		[UnmanagedFunctionPointer(CallingConvention.StdCall, CharSet = CharSet.Unicode)]
		public delegate ScanApiError SetSourceNamePtr(IntPtr handle, string sourceName);

		[UnmanagedFunctionPointer(CallingConvention.StdCall)]
		public delegate ScanApiError SetUnscannedFilesInReportLimitPtr(IntPtr handle, uint limit);

		/// <summary>
		/// The scan handle and the config handle are separate values; the config handle is the one
		/// made by CreateConfigHandle.
		/// </summary>
		[UnmanagedFunctionPointer(CallingConvention.StdCall)]
		public delegate ScanApiError StartScanPtr(IntPtr handle, IntPtr configHandle);

		/// <summary>
		/// email and comments are sent as UTF-8. The library sets result, which
		/// QuarantineApi.SubmitItem releases through FreeSubmissionResult after copying it.
		/// </summary>
		[UnmanagedFunctionPointer(CallingConvention.StdCall)]
		public delegate ScanApiError SubmitQuarantineItemPtr(
			IntPtr handle, int id, [MarshalAs(UnmanagedType.LPUTF8Str)] string email, [MarshalAs(UnmanagedType.LPUTF8Str)] string comments, out IntPtr result);

		[UnmanagedFunctionPointer(CallingConvention.StdCall)]
		public delegate ScanApiError UpdateCleaningResultsPtr(
			IntPtr handle,
			[MarshalAs(UnmanagedType.LPUTF8Str)] string infections,
			UIntPtr infectionsSize);

		// ===================== DLL Functions ====================
		public readonly CreateHandlePtr CreateHandle;

		public readonly DeleteHandlePtr DeleteHandle;

		public readonly StartScanPtr StartScan;

		public readonly AbortScanPtr AbortScan;

		public readonly RemoveInfectionsPtr RemoveInfections;

		public readonly UpdateCleaningResultsPtr UpdateCleaningResults;

		public readonly CreateConfigHandlePtr CreateConfigHandle;

		public readonly DeleteConfigHandlePtr DeleteConfigHandle;

		public readonly ScanInsideCompressedFilesPtr ScanInsideCompressedFiles;
		public readonly ScanOnlyKnownFilesTypesPtr ScanOnlyKnownFilesTypes;
		public readonly EnableHighPriorityScanningPtr EnableHighPriorityScanning;
		public readonly SetIncludedExtensionsPtr SetIncludedExtensions;
		public readonly SetExcludedExtensionsPtr SetExcludedExtensions;
		public readonly SetActionOnInfectionPtr SetActionOnInfection;
		public readonly SetScanTypePtr SetScanType;
		public readonly SetFolderToScanPtr SetFolderToScan;
		public readonly SetUnscannedFilesInReportLimitPtr SetUnscannedFilesInReportLimit;

		public readonly SetObjectHandlePtr SetObjectHandle;
		public readonly SetObjectSizePtr SetObjectSize;
		public readonly SetArchiveMaxNestedDepthPtr SetArchiveMaxNestedDepth;
		public readonly SetProgressIntervalPtr SetProgressInterval;
		public readonly SetApplicationNamePtr SetApplicationName;
		public readonly SetSourceNamePtr SetSourceName;
		public readonly SetObjectNamePtr SetObjectName;
		public readonly EnableVirusScanningPtr EnableVirusScanning;
		public readonly EnableSpywareScanningPtr EnableSpywareScanning;
		public readonly EnableRiskwareScanningPtr EnableRiskwareScanning;
		public readonly SetInfectionCallbackLimitPtr SetInfectionCallbackLimit;

		public readonly GetScanningReportPtr GetScanningReport;

		public readonly FreeStringPtr FreeString;

		public readonly CreateQuarantineHandlePtr CreateQuarantineHandle;
		public readonly DeleteQuarantineHandlePtr DeleteQuarantineHandle;
		public readonly ListQuarantineItemsPtr ListQuarantineItems;
		public readonly ListQuarantineItemsPtr ListQuarantineItemsEx;
		public readonly FreeQuarantineItemsPtr FreeQuarantineItems;
		public readonly FreeQuarantineItemsPtr FreeQuarantineItemsEx;
		public readonly DeleteQuarantineItemPtr DeleteQuarantineItem;
		public readonly RestoreQuarantineItemPtr RestoreQuarantineItem;
		public readonly SubmitQuarantineItemPtr SubmitQuarantineItem;
		public readonly FreeSubmissionResultPtr FreeSubmissionResult;
		public readonly GetQuarantineItemSizePtr GetQuarantineItemSize;
		public readonly ExtractQuarantineItemToMmfPtr ExtractQuarantineItemToMmf;

		public readonly ResetKarmaCachePtr ResetKarmaCache;
	}
}

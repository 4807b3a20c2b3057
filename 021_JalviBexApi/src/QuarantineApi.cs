/*
 * Wraps the quarantine functions of the native scan library behind IQuarantineApi. The constructor
 * loads ScanApiDll and creates one quarantine handle, and each later call passes that handle;
 * calls returning a ScanApiError go through Check, while the size and extraction calls return the
 * native value as is. Native results are copied into managed objects, and the native buffers are
 * freed in finally blocks. Dispose deletes the handle, then releases the library, and can run more
 * than once.
 */
namespace JalviBex.Api
{
	using System;
	using System.Collections.Generic;
	using System.Runtime.InteropServices;

	using JalviBex.OneClient;
	using NLog;

	/// <summary>
	/// Representation of submission result
	/// </summary>
	public sealed class SubmissionResult
	{
		public SubmissionResult(string supportTicketId, bool wasReportAsClean)
		{
			this.SupportTicketId = supportTicketId;
			this.WasReportedAsClean = wasReportAsClean;
		}

		public string SupportTicketId { get; }

		public bool WasReportedAsClean { get; }
	}

	/// <summary>
	/// Structure of submission result from native scanApi
	/// </summary>
	internal struct SubmissionResultNative
	{
		public string SupportTicketId;
		public bool WasReportedAsClean;
	}

	/// <summary>
	/// Field order must match the native layout. StructSize comes first so ListItems can read it to
	/// step from one item to the next.
	/// </summary>
	[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
	internal struct QuarantineItemNative
	{
		public UIntPtr StructSize;
		public int Id;
		public int TypeSPApi;
		public UIntPtr Size;
		/// <summary>
		/// Type is marshalled as an ANSI string and the other text fields as UTF-16, so the
		/// struct's CharSet.Auto does not decide these fields.
		/// </summary>
		[MarshalAs(UnmanagedType.LPStr)]
		public string Type;
		[MarshalAs(UnmanagedType.LPWStr)]
		public string MalwareName;
		[MarshalAs(UnmanagedType.LPWStr)]
		public string FilePath;
		[MarshalAs(UnmanagedType.LPWStr)]
		public string InfectionType;
		public UInt64 Timestamp;
		public IntPtr SubItems;
		/// <summary>
		/// Marshalled as a single byte, not the 4-byte default for bool.
		/// </summary>
		[MarshalAs(UnmanagedType.U1)]
		public bool PendingReboot;
	}
	/// <summary>
	/// The quarantine of the scanning service: lists, deletes, restores and submits items. Creating
	/// it throws ScanApiException when the library cannot be loaded or the handle not created, and
	/// every failing call throws ScanApiException with the service's code.
	/// </summary>
	public sealed class QuarantineApi : IQuarantineApi, IDisposable
	{
		private static readonly Logger _logger = LogManager.GetCurrentClassLogger();

		private ScanApiDll _dll;
		private IntPtr _handle;
		private readonly Action<bool> _connectionStateChanged;

		/// <summary>
		/// Kept in a field so native code can call it for as long as the handle lives.
		/// </summary>
		private readonly ScanApiDll.ConnectionStateChangedCallback _connectionCallback;

		public QuarantineApi(Action<bool> connectionStateChanged)
		{
			try
			{
				_dll = new ScanApiDll();
			}
			catch (Exception e)
			{
				throw new ScanApiException(ScanApiError.CannotLoadDll, e);
			}

			_connectionStateChanged = connectionStateChanged;
			// The context pointer is IntPtr.Zero because the delegate already carries this
			// instance.
			_connectionCallback = OnNativeConnectionStateChanged;

			ScanApiError error = _dll.CreateQuarantineHandle(Resolvers.CurrentNamespace, out _handle, _connectionCallback, IntPtr.Zero);
			// A zero handle is a failure even when the status is Success, and it is reported as
			// InvalidHandle. Dispose runs first so the loaded library is released before the
			// exception leaves the constructor.
			if (_handle == IntPtr.Zero || error != ScanApiError.Success)
			{
				Dispose();
				throw new ScanApiException(error == ScanApiError.Success ? ScanApiError.InvalidHandle : error);
			}
		}

		public IReadOnlyCollection<QuarantineItem> ListItems()
		{
			Check(_dll.ListQuarantineItemsEx(_handle, out IntPtr items, out uint itemCount));

			var result = new List<QuarantineItem>();
			try
			{
				// Each item starts with its own size, so the array is walked by that size.
				IntPtr item = items;
				for (uint i = 0; i < itemCount; i++)
				{
					result.Add(QuarantineItem.FromNative(item));
					// For example, if the first item's StructSize reads 120, the second item is
					// read at items + 120. The count ends the walk, so an itemCount of 0 gives an
					// empty list.
					item = IntPtr.Add(item, (int) Marshal.ReadIntPtr(item).ToInt64());
				}
			}
			finally
			{
				// This runs even if FromNative throws partway through, so the buffer is always
				// returned with the count the library reported.
				_dll.FreeQuarantineItemsEx(items, itemCount);
			}

			return result;
		}

		public void DeleteItem(int id)
		{
			Check(_dll.DeleteQuarantineItem(_handle, id));
		}

		public void RestoreItem(int id, int typeSPApi)
		{
			Check(_dll.RestoreQuarantineItem(_handle, id, typeSPApi));
		}

		public SubmissionResult SubmitItem(int id, string email, string comments)
		{
			Check(_dll.SubmitQuarantineItem(_handle, id, email, comments, out IntPtr result));
			try
			{
				// The fields are copied into a managed SubmissionResult before the finally block
				// hands the native block back.
				var native = (SubmissionResultNative) Marshal.PtrToStructure(result, typeof(SubmissionResultNative));
				return new SubmissionResult(native.SupportTicketId, native.WasReportedAsClean);
			}
			finally
			{
				_dll.FreeSubmissionResult(result);
			}
		}

		public UInt32 GetQuarantineItemSize(uint id, int subitemIndex)
		{
			// There is no Check here; the native value passes straight to the caller, as it does
			// in ExtractQuarantineItemToMmf.
			return _dll.GetQuarantineItemSize(_handle, id, subitemIndex);
		}

		public ExtractQuarantineItemStatus ExtractQuarantineItemToMmf(uint id, uint objectHandle, uint objectSize, int subitemIndex)
		{
			return _dll.ExtractQuarantineItemToMmf(_handle, id, objectHandle, objectSize, subitemIndex);
		}

		public void Dispose()
		{
			// _dll is null only after an earlier Dispose has finished, so a repeat call stops
			// here.
			if (_dll == null)
			{
				return;
			}

			if (_handle != IntPtr.Zero)
			{
				// The handle is deleted while the library is still loaded, because
				// DeleteQuarantineHandle is one of its exports.
				_dll.DeleteQuarantineHandle(_handle);
				_handle = IntPtr.Zero;
			}

			_dll.Dispose();
			_dll = null;
		}

		private static void Check(ScanApiError error)
		{
			if (error != ScanApiError.Success)
			{
				throw new ScanApiException(error);
			}
		}

		private void OnNativeConnectionStateChanged(bool isConnected, IntPtr context)
		{
			// Handler exceptions are logged and swallowed, so none of them propagates back into
			// the native caller.
			try
			{
				_connectionStateChanged?.Invoke(isConnected);
			}
			catch (Exception e)
			{
				_logger.Error(e, "Connection state handler failed");
			}
		}
	}
}

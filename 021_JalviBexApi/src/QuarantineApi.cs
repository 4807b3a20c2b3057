namespace JalviBex.Api
{
	using System;
	using System.Runtime.InteropServices;

	using JalviBex.OneClient;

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
	/// Field order and types must match the native struct exactly, because the items array is read
	/// through this layout.
	/// </summary>
	[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
	internal struct QuarantineItemNative
	{
		/// <summary>
		/// UIntPtr fields are 4 bytes in a 32-bit process and 8 in a 64-bit one, so the offsets of
		/// the later fields depend on the process bitness.
		/// </summary>
		public UIntPtr StructSize;
		public int Id;
		public int TypeSPApi;
		public UIntPtr Size;
		/// <summary>
		/// Type is read as an ANSI string while the next three fields are UTF-16.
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
		/// PendingReboot is a one-byte bool, matching a native bool instead of a 4-byte BOOL.
		/// </summary>
		[MarshalAs(UnmanagedType.U1)]
		public bool PendingReboot;
	}
}

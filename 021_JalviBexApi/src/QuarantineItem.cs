namespace JalviBex.Api
{
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using System.Runtime.InteropServices;

	/// <summary>
	/// One item of the quarantine, as listed by the scanning service. Items compare by reference.
	/// </summary>
	public sealed class QuarantineItem
	{
		public QuarantineItem(int id, int typeSPApi, string fileName, string filePath, string malwareName, string type,
			bool pendingReboot, IEnumerable<string> subItems, ulong timestamp = 0)
		{
			Id = id;
			TypeSPApi = typeSPApi;
			FileName = fileName;
			FilePath = filePath;
			MalwareName = malwareName;
			Type = type;
			PendingReboot = pendingReboot;
			SubItems = subItems?.ToList() ?? new List<string>();
			Timestamp = timestamp;
		}

		public int Id { get; }

		public int TypeSPApi { get; }

		/// <summary>
		/// The quarantined file's full path; empty for an infection of the system itself.
		/// </summary>
		public string FileName { get; }

		public string FilePath { get; }

		public string MalwareName { get; }

		/// <summary>
		/// The infection type, for example "Spyware" or "Riskware".
		/// </summary>
		public string Type { get; }

		public bool PendingReboot { get; }

		public IReadOnlyList<string> SubItems { get; }

		/// <summary>
		/// When the item was quarantined, as a file time.
		/// </summary>
		public ulong Timestamp { get; }

		/// <summary>
		/// Copies a native item; its sub-items are a zero-terminated array of UTF-16 string pointers.
		/// </summary>
		internal static QuarantineItem FromNative(IntPtr item)
		{
			var native = (QuarantineItemNative) Marshal.PtrToStructure(item, typeof(QuarantineItemNative));

			var subItems = new List<string>();
			if (native.SubItems != IntPtr.Zero)
			{
				for (int offset = 0; ; offset += IntPtr.Size)
				{
					IntPtr subItem = Marshal.ReadIntPtr(native.SubItems, offset);
					if (subItem == IntPtr.Zero)
					{
						break;
					}

					subItems.Add(Marshal.PtrToStringUni(subItem));
				}
			}

			return new QuarantineItem(native.Id, native.TypeSPApi, native.FilePath, native.FilePath, native.MalwareName,
				native.InfectionType, native.PendingReboot, subItems, native.Timestamp);
		}
	}
}

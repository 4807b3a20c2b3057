/*
 * Event data pairing a ScanProgressEventType with its text Content.
 */
namespace JalviBex.Api
{
	using System;

	public class ScanApiProgressEventArgs : EventArgs
	{
		public ScanProgressEventType Type { get; set; }
		public string Content { get; set; }
	}
}

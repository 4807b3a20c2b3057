namespace JalviBex.Api
{
	/// <summary>
	/// Enumeration of all scanning result
	/// </summary>
	public enum ScanResult
	{
		/// <summary>
		/// Indicates that scanning has completed
		/// </summary>
		Completed,

		/// <summary>
		/// Indicates that starting process returned error
		/// </summary>
		StartFailed,

		/// <summary>
		/// Indicates that scanning was canceled
		/// </summary>
		Cancelled,

		/// <summary>
		/// Indicates that error occurred during the scan process
		/// </summary>
		Error,

		/// <summary>
		/// Indicates that reboot is needed to complete removal procedure.
		/// </summary>
		RebootNeeded
	}

	/// <summary>
	/// Scan Progress Event tyoe
	/// </summary>
	public enum ScanProgressEventType
	{
		/// <summary>
		/// The misspelled member name is used as written; values match native event codes by
		/// position, so the order must stay fixed.
		/// </summary>
		Unknwon,
		Progress,
		Infections,
		Error,
		Done,
		CleaningStart,
		CleaningProgress,
		CleaningDone,
		InfectionFound
	}
}

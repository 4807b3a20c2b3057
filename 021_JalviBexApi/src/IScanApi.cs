namespace JalviBex.Api
{
	using System;
	using Utils;

	public interface IScanApi
	{
		/// <summary>
		/// Checks status for the last scan if it fails.
		/// </summary>
		ScanApiError LastError { get; }

		/// <summary>
		/// Called with scanning events.
		/// </summary>
		event EventHandler<ScanApiProgressEventArgs> OnProgress;

		/// <summary>
		///  Starts a scan according to the given scan options.
		/// </summary>
		/// <param name="config">A structure that holds all scan options.</param>
		/// <returns>True if succeeded</returns>
		bool StartScanning(ScanApiConfig config);

		/// <summary>
		/// Aborts a scan.
		/// </summary>
		/// <returns>True if succeeded</returns>
		bool AbortScan();

		/// <summary>
		/// Removes all infections that can be cleaned automatically. Infections that cannot be cleaned automatically are skipped.
		/// </summary>
		/// <param name="infections">A null terminated infections in json format buffer for the objects to clean</param>
		/// <returns>
		/// True if succeeded. The function returns True when scanning_done event of the respective scan is received. Check the error code and the results in the scanning_done message for cleaning status.
		/// </returns>
		bool RemoveInfections(string infections);

		/// <summary>
		/// Gets the reports of the last scan as json document and html file.
		/// </summary>
		/// <param name="jsonReport">The JSON report.</param>
		/// <returns>Null if failed. Path to the HTML report if succeeded</returns>
		string GetScanReports(ref string jsonReport);

		/// <summary>
		/// Updates already token cleaning results. This is test API.
		/// </summary>
		/// <param name="infections">A json array of modified cleaning results in scanning_done message.</param>
		/// <returns>True if succeeded</returns>
		bool UpdateRemovalResults(string infections);
	}
}

/*
 * Fetches the scan report once at construction, keeping its JSON text and its file path, then
 * uploads the JSON through the data pipeline when the app allows it. SpApiInfectionTypes holds the
 * lowercase infection type names as constant strings.
 */
using JalviBex.Api;
using System.Windows;

namespace JalviBex.ScanWizard
{
    public class ScanReportProcessor
    {
        public string PathToReport { get; }
        public ScanReportProcessor() {
            _jsonReport = "";
            // GetScanReports fills _jsonReport through ref and returns the report path. A readonly
            // field can be passed by ref only inside the constructor.
            PathToReport = (Application.Current as App).ScanAPI.GetScanReports(ref _jsonReport);
        }

        #region Resport to DIS
        private readonly string _jsonReport;

        public void SendJsonReportToDis()
        {
            if (string.IsNullOrWhiteSpace(_jsonReport))
            {
                _logger.Error("Report to DIS is empty");
                return;
            }

            if ((Application.Current as App).SendReportToDataPipeline)
            {
                _logger.Info("Preparing to upload scanning report to DIS...");
                _logger.Debug("Report to be sent: " + _jsonReport);

                // The using block disposes the API object whether or not the upload succeeds.
                using (DatapipelineApi datapipelineApi = new DatapipelineApi())
                {
                    // Any result other than SUCCESSFUL is logged as an error and is not retried.
                    var datapipelineErrorCode = datapipelineApi.Telemetry("av-scan-report", "av-scan-report-v1", _jsonReport);

                    if (datapipelineErrorCode == DatapipelineErrorCode.SUCCESSFUL)
                    {
                        _logger.Info("Scanning report is uploaded to DIS");
                    }
                    else
                    {
                        _logger.Error(string.Format("Failed to upload scanning report to DIS. Error {0}", datapipelineErrorCode));
                    }
                }
            }
            else
            {
                _logger.Info("Uploading of scanning report is disabled or not configured");
            }
        }
        #endregion

        static readonly NLog.Logger _logger = NLog.LogManager.GetCurrentClassLogger();
    }

    static class SpApiInfectionTypes
    {
        public static string Malware { get; } = "malware";
        public static string Spyware { get; } = "spyware";
        public static string Riskware { get; } = "riskware";
    }
}

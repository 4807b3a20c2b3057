using System;
using System.Globalization;
using System.Windows;
using System.Windows.Input;
using JalviBex.Tools;
using JalviBex.Wpf.Commands;
using NLog;

namespace JalviBex.ScanWizard.ViewModel
{
    /// <summary>
    /// Texts of the end page and the end event of the scan, chosen from the task data: stopped,
    /// clean, skipped, cleaning issues or infections. The report link opens the scan report.
    /// </summary>
    public class EndPageViewModel
    {
        public string Heading { get; private set; }

        public string SubHeading { get; private set; }

        public string Description { get; private set; }

        public string CloseText { get; private set; }

        public ICommand ShowReportCommand { get; }

        public EndPageViewModel(IScanEvent scanEvent)
        {
            _scanEvent = scanEvent;
            // The command stays disabled until SetupContent receives a non-empty report path.
            ShowReportCommand = new RelayCommand(_ => ExplorerShell.LaunchUrl(_reportPath), _ => !string.IsNullOrEmpty(_reportPath));
        }

        public void SetupContent(ScanningTaskData data, string reportPath)
        {
            if (data == null) { throw new ArgumentNullException(nameof(data)); }

            _reportPath = reportPath;

            string eventType;
            string headingId;
            // Order matters: a stop by the user wins over everything, and a zero infection count
            // reads as clean even when handling was skipped or cleaning failed.
            if (data.ScanningStoppedByUser)
            {
                eventType = ScanEvent.END_CANCELLED;
                headingId = "ScanWizard.EndStoppedTitle";
            }
            else if (data.InfectionsCount == 0)
            {
                eventType = ScanEvent.END_CLEAN;
                headingId = "ScanWizard.EndCleanTitle";
            }
            else if (data.HandlingWasSkipped)
            {
                eventType = ScanEvent.END_SKIPPED_CLEANING;
                headingId = "ScanWizard.EndSkippedTitle";
            }
            else if (data.CleaningFailed > 0)
            {
                eventType = ScanEvent.END_CLEANING_ISSUES;
                headingId = "ScanWizard.EndCleaningIssuesTitle";
            }
            else
            {
                eventType = ScanEvent.END_INFECTIONS;
                headingId = "ScanWizard.EndInfectionsTitle";
            }

            Heading = GetString(headingId);
            // A missing resource gives an empty sub-heading instead of failing on Replace; for
            // example, "{0} found" with a count of 3 becomes "3 found".
            SubHeading = (GetString("ScanWizard.EndHarmfulCount") ?? string.Empty)
                .Replace("{0}", data.InfectionsCount.ToString(CultureInfo.CurrentCulture));
            // The reboot text wins over the incomplete-scan text. With neither flag set,
            // Description keeps whatever value it had before.
            if (data.RebootNeeded)
            {
                Description = GetString("ScanWizard.EndRebootDescription");
            }
            else if (data.IncompleteScan)
            {
                Description = GetString("ScanWizard.EndIncompleteDescription");
            }
            CloseText = GetString(data.RebootNeeded ? "ScanWizard.RestartButton" : "ScanWizard.CloseButton");

            Uri reportUri = null;
            if (!string.IsNullOrEmpty(reportPath))
            {
                // A path that is not an absolute URI leaves reportUri null, and the end event is
                // still created.
                Uri.TryCreate(reportPath, UriKind.Absolute, out reportUri);
            }

            _logger.Info($"Scan ended: {eventType}, report '{reportPath}'");
            _scanEvent.Create(eventType, reportUri);

            // The main GUI is notified only when a report exists; the end event is sent either
            // way.
            if (!string.IsNullOrEmpty(reportPath))
            {
                CreateGuiNotifier().NotifyMainGuiOfNewReport();
            }
        }

        /// <summary>
        /// Overridable, so a subclass can supply strings without a running Application.
        /// </summary>
        protected virtual string GetString(string id)
        {
            // Returns null when the resource is missing or is not a string.
            return Application.Current.TryFindResource(id) as string;
        }

        protected virtual CuifGuiNotifier CreateGuiNotifier()
        {
            return new CuifGuiNotifier();
        }

        private static readonly Logger _logger = LogManager.GetCurrentClassLogger();

        private readonly IScanEvent _scanEvent;
        private string _reportPath;
    }
}

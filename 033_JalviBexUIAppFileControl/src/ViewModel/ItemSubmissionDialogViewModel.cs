/*
 * Drives a dialog that sends a quarantined item for analysis. The Report command starts in the
 * CollectingInformation phase, moves to SubmittingToCloud, runs the submission on a worker thread
 * and then moves to PresentingResults. The outcome is written into the ItemSubmissionInfo given to
 * the constructor, and entering PresentingResults makes the result page view model build its texts
 * and send telemetry. Cancel only raises the Cancelled event.
 */
using JalviBex.Api;
using JalviBex.UI.AppFileControl.Helpers;
using JalviBex.Wpf.Commands;
using NLog;
using System;
using System.Threading.Tasks;
using System.Windows.Input;


namespace JalviBex.UI.AppFileControl.ViewModel
{
    internal class ItemSubmissionDialogViewModel : Tools.NotifyPropertyChangedBase
    {
        /// <summary>
        /// Both events start with an empty handler, so raising them needs no null check even when
        /// nothing has subscribed.
        /// </summary>
        public event Action Confirmed = () => { };
        public event Action Cancelled = () => { };

        public ItemSubmissionDialogViewModel(
                IQuarantineItemManager quarantineItemManager,
                ItemSubmissionInfoPageViewModel infoPageViewModel,
                ItemSubmissionResultPageViewModel resultPageViewModel,
                IResourceLoader resourceLoader,
                ItemSubmissionInfo itemSubmissionInfo)
        {
            _quarantineItemManager = quarantineItemManager;
            InfoPageViewModel = infoPageViewModel;
            ResultPageViewModel = resultPageViewModel;
            _resourceLoader = resourceLoader;
            _itemSubmissionInfo = itemSubmissionInfo;
            ReportCommand = new RelayCommand(
                _ => OnReportCommand(), 
                _ => CanExecuteReport());
            CancelCommand = new RelayCommand(_ => OnCancelCommand());
        }

        /// <summary>
        /// ConfigureAwait(true) resumes on the context that ran the command after the worker-thread
        /// submission, so the phase setter and its change notifications run there.
        /// </summary>
        private async void OnCollectingInfoDone()
        {
            ItemSubmissionPhase = ItemSubmissionPhase.SubmittingToCloud;
            await Task.Run(() => SubmitItem()).ConfigureAwait(true);
            ItemSubmissionPhase = ItemSubmissionPhase.PresentingResults;
        }

        public ItemSubmissionPhase ItemSubmissionPhase
        {
            get { return _itemSubmissionPhase; }
            set {
                // The result page is filled and telemetry is sent before Set raises
                // PropertyChanged, so a view bound to the phase switches to a page whose texts are
                // already set. This runs on every assignment of PresentingResults.
                if( value == ItemSubmissionPhase.PresentingResults)
                {
                    ResultPageViewModel.PrepareResults();
                    ResultPageViewModel.SendResultsTelemetry();
                }
                Set(ref _itemSubmissionPhase, value); 
            }
        }
        
        public ItemSubmissionInfoPageViewModel InfoPageViewModel { get; }
        public ItemSubmissionResultPageViewModel ResultPageViewModel { get; }

        public ICommand ReportCommand { get; }
        public ICommand CancelCommand { get; }

        private void OnReportCommand()
        {
            // Only CollectingInformation starts a submission, so pressing Report again in a later
            // phase does nothing.
            switch( _itemSubmissionPhase)
            {
                case ItemSubmissionPhase.CollectingInformation:
                    OnCollectingInfoDone();
                    break;
            }
        }

        private bool CanExecuteReport()
        {
            // An empty address is accepted, and because the info page trims input, an entry of
            // only spaces also counts as empty.
            return InfoPageViewModel.EmailAddress.Length == 0 || InfoPageViewModel.EmailAddress.IsValidEmailAddress();
        }

        private void OnCancelCommand()
        {
            Cancelled();
        }

        /// <summary>
        /// On ScanApiException, SubmissionResult is left as it was and the error code goes to
        /// SubmissionError; the result page treats a null SubmissionResult as failure.
        /// </summary>
        private void SubmitItem()
        {
            try
            {
                _itemSubmissionInfo.SubmissionResult = _quarantineItemManager.SubmitItem(
                    _itemSubmissionInfo.QuarantineId,
                    _itemSubmissionInfo.EmailAddress,
                    _itemSubmissionInfo.Comments);

                _logger.Info("Successfully submitted item {0}, clean verdict={1}", _itemSubmissionInfo.QuarantineId, _itemSubmissionInfo.SubmissionResult.WasReportedAsClean);
            }
            catch( ScanApiException ex)
            {
                _logger.Error("Failed to submit item: {0}, Scan API error '{1}'", _itemSubmissionInfo.QuarantineId, ex.ErrorCode);
                _itemSubmissionInfo.SubmissionError = ex.ErrorCode;
                return;
            }
        }

        private static Logger _logger = LogManager.GetCurrentClassLogger();

        private readonly IQuarantineItemManager _quarantineItemManager;
        private readonly IResourceLoader _resourceLoader;

        private ItemSubmissionPhase _itemSubmissionPhase;
        private ItemSubmissionInfo _itemSubmissionInfo;
    }
}

/*
 * Turns the outcome stored in an ItemSubmissionInfo into the result page's status and texts, and
 * reports the same outcome as a telemetry event. PrepareResults and SendResultsTelemetry use the
 * same tests to choose among three cases. A missing SubmissionResult means failure, a result
 * reported as clean means a clean sample, and any other result means a sample sent as infected.
 * Both methods read the info when they are called, so the submission has to finish first.
 */
using JalviBex.Api;
using JalviBex.UI.AppFileControl.Helpers;
using Newtonsoft.Json.Linq;


namespace JalviBex.UI.AppFileControl.ViewModel
{
    internal class ItemSubmissionResultPageViewModel : Tools.NotifyPropertyChangedBase
    {
        public ItemSubmissionResultPageViewModel(IResourceLoader resourceLoader,
            ItemSubmissionInfo itemSubmissionInfo)
        {
            _resourceLoader = resourceLoader;
            _itemSubmissionInfo = itemSubmissionInfo;
        }

        public SubmitStatus SubmitResult
        {
            get
            {
                return _submitResult;
            }
            set
            {
                Set(ref _submitResult, value);
            }

        }
        public string ResultsTitle
        {
            get
            {
                return _resultsTitle;
            }
            set
            {
                Set(ref _resultsTitle, value);
            }
        }

        public string ResultsText1
        {
            get
            {
                return _resultsText1;
            }
            set
            {
                Set(ref _resultsText1, value);
            }
        }

        public string ResultsText2
        {
            get
            {
                return _resultsText2;
            }
            set
            {
                Set(ref _resultsText2, value);
            }
        }


        public void PrepareResults()
        {
            // A null result is the only failure signal here; the stored error code is not shown on
            // the page and is only sent with the telemetry.
            if (_itemSubmissionInfo.SubmissionResult == null)
            {
                SubmitResult = SubmitStatus.Failed;
                ResultsTitle = _resourceLoader.LoadString("AppFileControl.SubmissionDialog.ResultTitle.SendingFailed");
                ResultsText1 = _resourceLoader.LoadString("AppFileControl.SubmissionDialog.Failure");
                // Each branch sets all four properties, so a repeated call leaves no text from an
                // earlier outcome.
                ResultsText2 = "";
            }
            else if (_itemSubmissionInfo.SubmissionResult.WasReportedAsClean)
            {
                SubmitResult = SubmitStatus.SuccessClean;
                ResultsTitle = _resourceLoader.LoadString("AppFileControl.SubmissionDialog.ResultTitle.SampleSafe");
                ResultsText1 = _resourceLoader.LoadString("AppFileControl.SubmissionDialog.CleanResult");
                ResultsText2 = "";
            }
            else
            {
                SubmitResult = SubmitStatus.SuccessInfected;
                ResultsTitle = _resourceLoader.LoadString("AppFileControl.SubmissionDialog.ResultTitle.SampleSent");
                ResultsText1 = _resourceLoader.LoadString("AppFileControl.SubmissionDialog.InfectedResult.1");
                ResultsText2 = _resourceLoader.LoadString("AppFileControl.SubmissionDialog.InfectedResult.2");
            }
        }


        public void SendResultsTelemetry()
        {
            string status;
            // Error data stays null in both success cases. It is filled only when no result
            // exists, with the stored SubmissionError converted to text as the code.
            DatapipelineErrorData errorData = null;
            if(_itemSubmissionInfo.SubmissionResult == null )
            {
                status = "failed";
                errorData = new DatapipelineErrorData();
                errorData.reason = "sample_submit_failed";
                errorData.category = DatapipelineErrorCategory.API;
                errorData.code = _itemSubmissionInfo.SubmissionError.ToString();
            }
            else if(_itemSubmissionInfo.SubmissionResult.WasReportedAsClean)
            {
                status = "success_clean";
            }
            else
            {
                status = "success_infected";
            }

            // The context is compact JSON with one field, for example {"status":"success_clean"}.
            JObject context = new JObject();
            context["status"] = status;

            DatapipelineApiApplicationAction("sample_submitted_event", context.ToString(Newtonsoft.Json.Formatting.None), errorData, 0);
        }


        /// <summary>
        /// Protected and virtual, so a derived class can replace the call to the data pipeline.
        /// Each call creates its own DatapipelineApi and disposes it when the using block ends, and
        /// SendResultsTelemetry always passes 0 as the flags.
        /// </summary>
        protected virtual void DatapipelineApiApplicationAction(string actionId, string context, DatapipelineErrorData error, uint flags)
        {
            using (var datapipeline = new DatapipelineApi())
            {
                datapipeline.ApplicationAction(
                    actionId,
                    context,
                    error,
                    flags
                    );
            }
        }

        private readonly IResourceLoader _resourceLoader;
        private readonly ItemSubmissionInfo _itemSubmissionInfo;
        private SubmitStatus _submitResult;
        private string _resultsTitle = string.Empty;
        private string _resultsText1 = string.Empty;
        private string _resultsText2 = string.Empty;
    }
}

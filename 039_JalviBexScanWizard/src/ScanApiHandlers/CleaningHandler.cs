using System;
using System.Windows;
using JalviBex.Api;
using Newtonsoft.Json;

namespace JalviBex.ScanWizard.ScanApiHandlers
{
    /// <summary>
    /// Fills the cleaning data of the task from the Scan API progress events. Subscribes when
    /// created, so it runs before handlers attached later; Dispose unsubscribes.
    /// </summary>
    public class CleaningHandler : IDisposable
    {
        private readonly IScanApi _scanApi;
        private readonly ScanningTaskData _data;

        /// <summary>
        /// Reads the API and task data from the running application, so Application.Current must be
        /// this App.
        /// </summary>
        public CleaningHandler()
            : this(((App)Application.Current).ScanAPI, ((App)Application.Current).ScanTaskData)
        {
        }

        internal CleaningHandler(IScanApi scanApi, ScanningTaskData data)
        {
            _scanApi = scanApi;
            _data = data;
            _scanApi.OnProgress += OnProgress;
        }

        private void OnProgress(object sender, ScanApiProgressEventArgs e)
        {
            switch (e.Type)
            {
                case ScanProgressEventType.CleaningProgress:
                    // Each progress event replaces the previous snapshot instead of merging into
                    // it.
                    _data.CleaningProgress = JsonConvert.DeserializeObject<CleanProgress>(e.Content);
                    break;
                case ScanProgressEventType.CleaningDone:
                    _data.CleaningResult = JsonConvert.DeserializeObject<CleanEnd>(e.Content);
                    // The task data shows a reboot need only after the done event has arrived.
                    _data.RebootNeeded = _data.CleaningResult.RebootNeeded;
                    break;
                default:
                    break;
            }
        }

        public void Dispose()
        {
            _scanApi.OnProgress -= OnProgress;
        }
    }
}

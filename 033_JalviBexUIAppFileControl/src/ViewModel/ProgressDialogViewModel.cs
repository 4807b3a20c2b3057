/*
 * Tracks the progress of an asynchronous batch for a dialog. Each progress event from the batch is
 * forwarded through the UI action executor, counted, and turned into a completed fraction, a
 * percentage title and an error flag. The constructor subscribes before Start can run the batch.
 */
using JalviBex.UI.AppFileControl.Helpers;
using JalviBex.UI.AppFileControl.Model;
using System;
using System.Globalization;

namespace JalviBex.UI.AppFileControl.ViewModel
{
    internal class ProgressDialogViewModel : Tools.NotifyPropertyChangedBase
    {
        public ProgressDialogViewModel(IAsyncBatch batch, IUiActionExecutor uiActionExecutor, IResourceLoader resourceLoader)
        {
            _batch = batch;
            _uiActionExecutor = uiActionExecutor;
            _resourceLoader = resourceLoader;
            _batch.Progress += OnOperationProgressAsync;
        }

        public string Title =>
            string.Format(CultureInfo.CurrentCulture,
                _resourceLoader.LoadString("AppFileControl.Progress.Title"),
                (int)Math.Floor(100 * Progress));

        public string Description =>
            string.Format(CultureInfo.CurrentCulture,
                _resourceLoader.LoadString("AppFileControl.Progress.Description"),
                _batch.Count);

        public double Progress { get; private set; }

        public bool Error { get; private set; }

        public void Start()
        {
            _batch.Start();
        }

        private void OnOperationProgress(bool error)
        {
            // Every event counts as one finished item, whether it failed or not. After 2 of 3
            // items, Progress is 0.666… and the title shows 66, because the percentage is floored.
            _progress++;
            Progress = 1.0 * _progress / _batch.Count;
            RaisePropertyChanged(nameof(Progress));
            RaisePropertyChanged(nameof(Title));

            // Error latches: once any item fails it stays true, and its change is raised only the
            // first time.
            if (!Error && error)
            {
                Error = true;
                RaisePropertyChanged(nameof(Error));
            }

        }

        private void OnOperationProgressAsync(bool error) =>
            _uiActionExecutor.ExecuteAsync(() => OnOperationProgress(error));

        private readonly IAsyncBatch _batch;
        private readonly IUiActionExecutor _uiActionExecutor;
        private readonly IResourceLoader _resourceLoader;
        private int _progress;
    }
}

/*
 * Contract for cancellable asynchronous work that reports an optional progress value and raises
 * events when progress changes or the work ends.
 */
using System;
using System.Threading.Tasks;

namespace JalviBex.Tools.OneClient.ConnectionChecker.ViewModel
{
    interface IBackgroundWorker
    {
        Task DoWorkAsync(); 
        Task CancelAsync();
        Task DisposeAsync();

        bool IsWorking { get; }
        event EventHandler WorkFinished;
        double? Progress { get; }
        event EventHandler ProgressChanged;
    }
}

namespace JalviBex.UI.AppFileControl.Model
{
    internal delegate void BatchProgressEventHandler(bool error);

    internal delegate void BatchCompletedEventHandler(bool canceled);

    /// <summary>
    /// A list of work items run in the background: Progress once per item, Completed once at the
    /// end.
    /// </summary>
    internal interface IAsyncBatch
    {
        int Count { get; }

        event BatchProgressEventHandler Progress;
        event BatchCompletedEventHandler Completed;

        void Start();
        void Cancel();
    }
}

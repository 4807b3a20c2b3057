using JalviBex.UI.AppFileControl.Model;

namespace JalviBex.UI.AppFileControl
{
    /// <summary>
    /// Runs a batch while showing its progress; false when any item failed.
    /// </summary>
    internal interface IProgressDialog
    {
        bool RunAsyncBatch(IAsyncBatch batch);
    }
}

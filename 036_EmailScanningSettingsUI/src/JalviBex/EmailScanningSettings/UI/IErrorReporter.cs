/*
 * Takes an error message and passes it on to be reported.
 */
namespace JalviBex.EmailScanningSettings.UI
{
    public interface IErrorReporter
    {
        void ReportError(string message);
    }
}

/*
 * Shows error messages as modal message boxes owned by the given window, so each box stays above
 * that window.
 */
using System.Windows;

namespace EmailScanningSettingsUI
{
    public class ErrorReporter : IErrorReporter
    {
        private readonly Window _owner;

        public ErrorReporter(Window owner)
        {
            _owner = owner;
        }

        public void ReportError(string message)
        {
            MessageBox.Show(_owner, message, "", MessageBoxButton.OK, MessageBoxImage.Error);
        }
    }
}

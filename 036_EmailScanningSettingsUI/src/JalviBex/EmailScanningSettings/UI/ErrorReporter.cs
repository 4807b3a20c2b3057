/*
 * Shows error messages to the user as a modal message box owned by the given window.
 */
using System.Windows;
using JetBrains.Annotations;

namespace JalviBex.EmailScanningSettings.UI
{
    [UsedImplicitly]
    public class ErrorReporter : IErrorReporter
    {
        private readonly Window _owner;

        public ErrorReporter(Window owner)
        {
            _owner = owner;
        }

        public void ReportError(string message)
        {
            // The caption is empty, with an OK button and the error icon.
            MessageBox.Show(_owner, message, "", MessageBoxButton.OK, MessageBoxImage.Error);
        }
    }
}

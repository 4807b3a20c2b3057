/*
 * Immutable pair of a command's availability flag and an optional text explaining why it is
 * unavailable.
 */
namespace JalviBex.SwupUI.Helpers
{
    internal class CanExecuteInfo
    {
        public CanExecuteInfo(bool canExecute, string reason)
        {
            CanExecute = canExecute;
            Reason = reason;
        }

        public bool CanExecute { get; }

        public string Reason { get; }
    }
}

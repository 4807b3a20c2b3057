/*
 * Defines the process exit codes and the one place that sets them: ExitWithReturnCode logs the
 * code and shuts the WPF application down with it as the exit code, and SelectAction maps a chosen
 * Action onto its code.
 */
using NLog;

namespace JalviBex.ActionOnInfectionUI
{
    public enum ReturnCode
    {
        None = 0,
        Error = 1,
        CouldNotRunUi = 2,
        StopSignaled = 3,
        Cancel = 4,
        /// <summary>
        /// Codes from 100 on match Action members one to one, while those below 100 report outcomes
        /// with no action chosen.
        /// </summary>
        Delete = 100,
        Disinfect = 101,
        Quarantine = 102,
        Rename = 103,
        Block = 104,
        Exclude = 105
    }

    public static class ReturnCodeSetter
    {
        private static Logger _logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Set after the first shutdown request, so later calls, such as the one made when the
        /// window closes, cannot replace the exit code.
        /// </summary>
        private static bool _returnCodeWasSet;

        public static void ExitWithReturnCode(ReturnCode code)
        {
            if (!_returnCodeWasSet)
            {
                _logger.Info($"Return code: {code}");
                System.Windows.Application.Current.Shutdown((int) code);
                _returnCodeWasSet = true;
            }
        }

        public static void SelectAction(Action action)
        {
            switch (action)
            {
                case Action.Delete:
                    ExitWithReturnCode(ReturnCode.Delete);
                    break;
                case Action.Disinfect:
                    ExitWithReturnCode(ReturnCode.Disinfect);
                    break;
                case Action.Quarantine:
                    ExitWithReturnCode(ReturnCode.Quarantine);
                    break;
                case Action.Rename:
                    ExitWithReturnCode(ReturnCode.Rename);
                    break;
                case Action.Block:
                    ExitWithReturnCode(ReturnCode.Block);
                    break;
                case Action.Exclude:
                    ExitWithReturnCode(ReturnCode.Exclude);
                    break;
                // Unknown, None and any unlisted value exit with Error.
                default:
                    ExitWithReturnCode(ReturnCode.Error);
                    break;
            }
        }
    }
}

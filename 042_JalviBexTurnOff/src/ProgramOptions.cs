using System;
using System.Linq;
using NLog;

namespace JalviBex.TurnOff
{
    /// <summary>
    /// Reads the feature to switch off from the "/Action=" argument its callers pass
    /// (OpenUICommand.OpenUI("TurnOff", "/Action=...")).
    /// </summary>
    public class ProgramOptions
    {
        private static readonly Logger _logger = LogManager.GetCurrentClassLogger();

        private const string ActionParam = "/Action=";

        public Action Action { get; }

        /// <summary>
        /// Only the first argument starting with "/Action=" counts, and the prefix match is
        /// case-sensitive; Action stays Undefined if no such argument is given and is Invalid for
        /// a value no caller sends.
        /// </summary>
        public ProgramOptions(string[] args)
        {
            _logger.Info(String.Join(" ", args));

            string value = args?.Where(arg => arg.StartsWith(ActionParam, StringComparison.Ordinal))
                                .Select(str => str.Substring(ActionParam.Length))
                                    .FirstOrDefault();
            if (value == null)
                return;

            switch (value)
            {
                case "TurnAvOff": Action = Action.TurnOffAntiVirus; break;
                case "TurnRealTimeScanningOff": Action = Action.TurnOffRealTimeScanning; break;
                case "TurnDeepGuardOff": Action = Action.TurnOffDeepGuard; break;
                default: Action = Action.Invalid; break;
            }
        }
    }
}

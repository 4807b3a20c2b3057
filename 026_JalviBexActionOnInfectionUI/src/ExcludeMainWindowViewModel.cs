/*
 * Supplies the exclude dialog's displayed path, threat and alert type, and turns the user's choice
 * into a ReturnCode. Trust writes the exclusion through Excluder; cancel reports
 * ReturnCode.Cancel.
 */
using System;
using NLog;
using System.IO;
using JalviBex.Api;

namespace JalviBex.ActionOnInfectionUI
{
    internal class ExcludeMainWindowViewModel // no need to use ViewModelBase from Hub Client here
    {
        private ProgramOptions _options { get; }

        public string Location { get; }

        public string Threat { get; }

        public AlertType AlertType { get; }

        public ExcludeMainWindowViewModel(ProgramOptions options)
        {
            _options = options;
            // The appended backslash matters for drive-only locations: "C:" becomes "C:\" and
            // yields "C:\a.exe" instead of "C:a.exe".
            Location = Path.Combine(_options.Infection.Location + "\\", _options.Infection.FileName);
            Threat = _options.Infection.Threat;
            AlertType = _options.Infection.AlertType;
        }

        public void SelectTrust()
        {
            ExcludeInfectedApplication();
        }

        private void ExcludeInfectedApplication()
        {
            try
            {
                // Settings are opened at system scope, and any failure opening or writing them
                // ends in the catch as Error. The launching process reads this process's exit code
                // back as a ReturnCode.
                using (CosmosApi cosmosApi = new CosmosApi(CosmosScope.System, "Action On Infection GUI"))
                {
                    var settingsApi = new SettingsApi(cosmosApi);
                    var excluder = new Excluder(settingsApi, _options);
                    ReturnCodeSetter.ExitWithReturnCode(excluder.ExcludeInfectedApplication() ? ReturnCode.Exclude : ReturnCode.Error);
                }
            }
            catch (Exception e)
            {
                _logger.Error(e, "Error in exclude mode");
                ReturnCodeSetter.ExitWithReturnCode(ReturnCode.Error);
            }
        }

        public void CancelSelection()
        {
            ReturnCodeSetter.ExitWithReturnCode(ReturnCode.Cancel);
        }

        private static Logger _logger = LogManager.GetCurrentClassLogger();
    }
}

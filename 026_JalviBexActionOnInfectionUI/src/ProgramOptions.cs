/*
 * Decodes the command-line arguments and takes the work mode and the infection from them. Each
 * argument is decoded with StringUtils.FromBase64 and dropped if that throws. The decoded
 * arguments are checked for four prefixes in a fixed order. Each prefix found with a non-empty
 * payload overwrites InfectionJson, Infection and WorkMode, so the last match in that order wins:
 * "/Infection=" together with "/ExcludeDialog=" gives ExcludeDialog.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using NLog;

namespace JalviBex.ActionOnInfectionUI
{
    public class ProgramOptions
    {
        public const string InfectionParam = @"/Infection=";
        public const string RemoveDialogParam = @"/RemoveDialog=";
        public const string ExcludeDialogParam = @"/ExcludeDialog=";
        public const string ElevateToExcludeParam = @"/ElevateToExclude=";
        public string InfectionJson { get; private set; }

        public Infection Infection { get; private set; }

        public WorkMode WorkMode { get; private set; }

        public ProgramOptions(string[] args)
        {
            if (args == null)
            {
                throw new ArgumentNullException("args");
            }

            var decodedArgs = new List<string>();
            // Args are encoded by caller. We decode them here.
            for (int i = 0; i < args.Length; ++i)
            {
                try
                {
                    string decodedArg = StringUtils.FromBase64(args[i]);
                    decodedArgs.Add(decodedArg);
                    _logger.Debug($"Arg[{i}] = {decodedArg}");
                }
                catch (Exception e)
                {
                    _logger.Debug(e, $"Failed to parse Arg[{i}] = '{args[i]}'. Skip it.");
                }
            }

            // Set the working mode.
            // We never expect hub client to call tool with all of these switches.
            if (decodedArgs.Count > 0)
            {
                // If no argument decodes, none of these checks run and the three properties keep
                // their defaults.
                CheckWorkMode(InfectionParam, decodedArgs, WorkMode.SelectDialog);
                CheckWorkMode(RemoveDialogParam, decodedArgs, WorkMode.RemoveDialog);
                CheckWorkMode(ExcludeDialogParam, decodedArgs, WorkMode.ExcludeDialog);
                CheckWorkMode(ElevateToExcludeParam, decodedArgs, WorkMode.ElevateToExclude);
            }
        }

        private void CheckWorkMode(string param, IEnumerable<string> decodedArgs, WorkMode modeToCheck)
        {
            // Only the first argument with the prefix counts. For example, "/RemoveDialog={...}"
            // yields everything after its 14-character prefix.
            string infectionJson = decodedArgs
                .Where(arg => arg.StartsWith(param, StringComparison.Ordinal))
                .Select(str => str.Substring(param.Length))
                .FirstOrDefault();

            if (!string.IsNullOrEmpty(infectionJson))
            {
                InfectionJson = infectionJson;
                // Malformed JSON throws here and out of the constructor, and
                // App.ApplicationStartup reports it as Error.
                Infection = JsonConvert.DeserializeObject<Infection>(infectionJson);
                WorkMode = modeToCheck;
            }
        }

        private static Logger _logger = LogManager.GetCurrentClassLogger();
    }
}

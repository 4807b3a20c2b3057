/*
 * Reads command-line arguments and keeps only the value of the first /Url= argument.
 */
using System;
using System.Linq;
using NLog;

namespace JalviBex.HelpUI
{
    public class ProgramOptions
    {
        private static readonly Logger _logger = LogManager.GetCurrentClassLogger();

        private const string UrlParam  = "/Url=";

        public string Url { get; set; }

        public ProgramOptions(string[] args)
        {
            _logger.Info(String.Join(" ", args));

            if (args != null && args.Length != 0)
            {
                Url = args.Where(arg => arg.StartsWith(UrlParam, StringComparison.Ordinal))
                                .Select(str => str.Substring(UrlParam.Length))
                                    .FirstOrDefault();
            }
        }
    }
}

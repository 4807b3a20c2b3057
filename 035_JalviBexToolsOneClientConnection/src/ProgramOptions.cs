/*
 * Parses command-line switches written as "/Name" or "/Name=value", matched case-sensitively by
 * exact text or prefix. Product, environment, report and proxies are read only when /SilentMode is
 * present, with product and environment falling back to configured defaults. A missing required
 * value throws InvalidOperationException. /Localization is read whenever any argument is given;
 * with no arguments every default stays and Localization is null.
 */
using NLog;
using System;
using System.Collections.Generic;
using System.Linq;

namespace JalviBex.Tools.OneClient.ConnectionChecker
{
    class ProgramOptions
    {
        private static readonly NLog.Logger _logger = LogManager.GetCurrentClassLogger();
        private const string SilentModeId = "/SilentMode";
        private const string ProductId = "/Product=";
        private const string EnvironmentId = "/Environment=";
        private const string ReportId = "/Report=";
        private const string ProxyId = "/Proxy=";
        private const string LocalizationId = "/Localization=";

        public bool SilentMode { get; set; } = false;
        public string Product { get; set; } = "";
        public string Environment { get; set; } = "";
        public string Report { get; set; } = "";
        public List<string> Proxies { get; set; } = new List<string>();
        public string Localization { get; }

        public ProgramOptions(string[] args, JalviBex.Api.ISettings settings)
        {
            if (args.Length > 0)
            {
                _logger.Debug(string.Join(", ", args));
                SilentMode = Is(args, SilentModeId);
                if (SilentMode)
                {
                    var configuration = new Configuration.Default(settings);

                    // The fallback applies only when the switch is absent. "/Product=" with
                    // nothing after it yields an empty string, which does not fall back and then
                    // fails the check below.
                    Product = GetValue(args, ProductId) ?? configuration.ProductName;
                    Environment = GetValue(args, EnvironmentId) ?? configuration.EnvironmentName;

                    Report = GetValue(args, ReportId);
                    // Collects every /Proxy= occurrence in order; for example, "/Proxy=a /Proxy=b"
                    // gives [a, b].
                    Proxies.AddRange(GetValues(args, ProxyId));

                    if (string.IsNullOrEmpty(Product) || string.IsNullOrEmpty(Environment) || string.IsNullOrEmpty(Report))
                    {
                        throw new InvalidOperationException($"Invalig arguments for silent mode. Arguments: '{string.Join(" ", args)}'");
                    }
                }

                Localization = GetValue(args, LocalizationId);
            }
        }

        /// <summary>
        /// Exact, case-sensitive match, so "/silentmode" is not recognized.
        /// </summary>
        private static bool Is(string[] args, string optionName) =>
            args.Contains(optionName);

        /// <summary>
        /// When a switch is repeated, its first occurrence wins.
        /// </summary>
        private static string GetValue(string[] args, string optionName) =>
            GetValues(args, optionName).FirstOrDefault();

        private static IEnumerable<string> GetValues(string[] args, string optionName) =>
            args.Where(arg => arg.StartsWith(optionName)).Select(str => str.Substring(optionName.Length));
    }
}

/*
 * Parses command-line arguments into a UI mode, a scan type and a list of targets. Options are
 * matched by case-insensitive prefix, and the first matching argument for each option wins. Any
 * argument not starting with "/" or "--" is a target. The argument constructor defaults to
 * ScanWizard mode, a Quick scan and no targets. The parameterless constructor leaves the
 * properties at their type defaults.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using JalviBex.Api;

namespace JalviBex.ScanWizard
{
    public class ProgramOptions
    {
        public enum ScanMode
        {
            None,
            ScanWizard,
            DART,
            ExcludeApps
        }

        private const string _dartId = "dart";
        private const string _fullScanId = "full";
        private const string _folderScanId = "folder";
        private const string _optionIndicator = "/";
        private const string _optionIndicatorAlt = "--";
        private const string _uiModeId = _optionIndicator + "ScanMode=";
        private const string _scanTypeId = _optionIndicator + "ScanType=";
        private const string _excludeApps = _optionIndicator + "AppExclusions";

        private static readonly NLog.Logger _logger = NLog.LogManager.GetCurrentClassLogger();

        public ScanMode UIMode { get; set; }

        public ScanApiScanType ScanningType { get; set; }

        /// <summary>
        /// Empty unless the argument constructor receives at least one argument.
        /// </summary>
        public ReadOnlyCollection<string> Targets { get; } = new List<string>().AsReadOnly();

        internal static bool HasPrefix(string arg, string prefix) {

            return arg.StartsWith(prefix, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Construct a ProgramOptions object
        /// </summary>
        public ProgramOptions()
        {
        }

        /// <summary>
        /// Construct a ProgramOptions object and parse the arguments
        /// </summary>
        /// <param name="args">program args</param>
        public ProgramOptions(string[] args)
        {
            UIMode = ScanMode.ScanWizard;
            ScanningType = ScanApiScanType.Quick;

            // Example: "/scanmode=dart" yields "dart", which selects DART mode.
            string uiModeTemp = args.Where((arg) => HasPrefix(arg, _uiModeId)).Select(str => str.Substring(_uiModeId.Length)).FirstOrDefault();
            string scanTypeTemp = args.Where((arg) => HasPrefix(arg, _scanTypeId)).Select(str => str.Substring(_scanTypeId.Length)).FirstOrDefault();
            // This keeps the leading prefix length of the argument, so the value is the matched
            // "/AppExclusions" text itself. Any argument starting with it, such as
            // "/AppExclusions=x", selects ExcludeApps.
            string appExclusionsTemp = args.Where((arg) => HasPrefix(arg, _excludeApps)).Select(str => str.Substring(0, _excludeApps.Length)).FirstOrDefault();

            if (args != null && args.Length > 0)
            {
                _logger.Debug(string.Join(", ", args));
                // behavioral handling
                if (!String.IsNullOrEmpty(uiModeTemp) && uiModeTemp.Equals(_dartId, StringComparison.OrdinalIgnoreCase))
                {
                    UIMode = ScanMode.DART;
                }
                else if (!string.IsNullOrEmpty(appExclusionsTemp))
                {
                    UIMode = ScanMode.ExcludeApps;
                }

                // scan type handling
                if (!String.IsNullOrEmpty(scanTypeTemp))
                {
                    // A scan type value that is not recognised leaves the Quick default in
                    // place.
                    if (scanTypeTemp.Equals(_fullScanId, StringComparison.OrdinalIgnoreCase))
                    {
                        ScanningType = ScanApiScanType.Full;
                    }
                    else if (scanTypeTemp.Equals(_folderScanId, StringComparison.OrdinalIgnoreCase))
                    {
                        ScanningType = ScanApiScanType.Folder;
                    }
                }

                _logger.Info($"Setting value: {UIMode} {ScanningType}");

                // Example: the arguments "/ScanType=folder", "--verbose" and "folderA" give a
                // Folder scan with Targets holding only "folderA".
                Targets = args.Where((arg) => !HasPrefix(arg, _optionIndicator) && !HasPrefix(arg, _optionIndicatorAlt)).ToList().AsReadOnly();
            }
        }
    }
}

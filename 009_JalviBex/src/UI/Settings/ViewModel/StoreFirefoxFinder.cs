/*
 * Finds a Firefox installed as a Windows Store package and returns a command that launches it, or
 * null. On Windows 10 or later it runs PowerShell to list every package family name. It takes the
 * first output line starting with Mozilla.Firefox_ and wraps it as shell:appsFolder\<name>!App.
 * The OS check and the PowerShell call are virtual, so a subclass can replace either.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using NLog;

namespace JalviBex.UI.Settings.ViewModel
{
    class StoreFirefoxFinder
    {
        public string FindStoreFirefoxAppRunCommand()
        {
            if (!IsWindows10OrLater())
            {
                return null;
            }

            string packages = GetPackagesFromPowerShell();
            if (!string.IsNullOrEmpty(packages))
            {
                string firefoxAppId = FindFirefox(packages);
                if (firefoxAppId != null)
                {
                    // Lines come from splitting on '\n' only, so a matched line still carries the
                    // '\r' and any padding from PowerShell's table output, and trimming removes
                    // them. For Mozilla.Firefox_abc\r the result is
                    // shell:appsFolder\Mozilla.Firefox_abc!App.
                    firefoxAppId = firefoxAppId.Trim();
                    _logger.Debug("Found Firefox app ID: '" + firefoxAppId + "'");
                    return @"shell:appsFolder\" + firefoxAppId.Trim() + @"!App";
                }
            }

            return null;
        }

        protected virtual bool IsWindows10OrLater()
        {
            return System.Environment.OSVersion.Version.Major >= 10;
        }

        protected virtual string GetPackagesFromPowerShell()
        {
            using (Process powerShell = new Process())
            {
                powerShell.StartInfo.UseShellExecute = false;
                powerShell.StartInfo.CreateNoWindow = true;
                powerShell.StartInfo.RedirectStandardOutput = true;
                powerShell.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                powerShell.StartInfo.FileName = "powershell.exe";
                powerShell.StartInfo.Arguments = "Get-AppxPackage | select PackageFamilyName";
                _logger.Debug("Starting PowerShell");
                try
                {
                    powerShell.Start();
                    // Reading all output before WaitForExit keeps the child from blocking on a
                    // full output pipe. Only a Win32Exception, such as powershell.exe failing to
                    // start, is turned into null; other exceptions propagate.
                    string output = powerShell.StandardOutput.ReadToEnd();
                    powerShell.WaitForExit();
                    _logger.Debug("PowerShell exited");
                    return output;
                }
                catch (System.ComponentModel.Win32Exception e)
                {
                    _logger.Error(e.Message);
                    return null;
                }
            }
        }

        private string FindFirefox(string newlineSeparatedString)
        {
            // The PackageFamilyName header and the dashed separator line never match the prefix,
            // so only package lines can be returned; the comparison is case-sensitive.
            List<string> packageNames = newlineSeparatedString.Split('\n').ToList();
            foreach (string packageName in packageNames)
            {
                if (packageName.StartsWith("Mozilla.Firefox_", System.StringComparison.InvariantCulture))
                {
                    return packageName;
                }
            }
            return null;
        }

        private static Logger _logger = LogManager.GetCurrentClassLogger();
    }
}

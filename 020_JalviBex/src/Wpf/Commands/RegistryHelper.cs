/*
 * Reads a string value from HKLM, trying each given registry view in turn.
 */
using System;
using Microsoft.Win32;
using NLog;

namespace JalviBex.Wpf.Commands
{
    internal static class RegistryHelper
    {
        private static Logger _logger = LogManager.GetCurrentClassLogger();

        public static string GetRegistryValue(string path, string name, params RegistryView[] registryViews)
        {
            try
            {
                // The first view in which the key exists wins, even if the value there is missing
                // or not a string; in that case null is returned and later views are not tried.
                foreach (var registryView in registryViews)
                {
                    using var rootKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, registryView);
                    var hotFilterKey = rootKey.OpenSubKey(path);

                    if (hotFilterKey != null)
                    {
                        return hotFilterKey.GetValue(name) as string;
                    }
                }
            }
            catch (Exception ex)
            {
                // Any error is logged and reported as null, the same result as a missing key or an
                // empty view list.
                _logger.Error(ex);
            }

            return null;
        }
    }
}

/*
 * Writes diagnostic values into the 32-bit view of the local machine registry, but only when a
 * debug switch value elsewhere in that hive is non-zero. Both public methods go through one
 * private writer that swallows every error, so debugging output can never stop the run.
 */
using System;
using Microsoft.Win32;
using NLog;

namespace JalviBex.RadarTools.Utilities
{
    internal class DebugInfoWriter
    {
        private static readonly Logger Log = LogManager.GetCurrentClassLogger();

        private const string OneClientDebugRegistryPath = @"SOFTWARE\JalviBex_Debug\OneClient";
        private const string RadarDebugRegistryPath = @"SOFTWARE\JalviBex_Debug\Radar";
        private const string DebugRegistryValueName = "RadarDebug";

        internal void WriteCommandLine(string cmd)
        {
            Write("LastCommandLine", cmd);
        }

        internal void WriteUsageStatus(string cmd)
        {
            Write("LastUsageStatus", cmd);
        }

        /// <summary>
        /// Each key handle is disposed in the finally block, whether the write happened, was
        /// skipped or failed.
        /// </summary>
        private static void Write(string key, object value)
        {
            RegistryKey hKeyUninstall = null;
            RegistryKey hKeyOneClientDebug = null;
            RegistryKey hKeyRadarDebug = null;

            try
            {
                hKeyUninstall =
                    RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32);
                hKeyOneClientDebug = hKeyUninstall.OpenSubKey(OneClientDebugRegistryPath);

                // A missing key or missing value reads as 0 and disables writing. A value such as
                // 1 enables it. A non-numeric string makes Convert.ToInt32 throw, and the
                // exception is caught below.
                var debugEnabled = hKeyOneClientDebug?.GetValue(DebugRegistryValueName, 0) ?? 0;
                if (Convert.ToInt32(debugEnabled) == 0)
                {
                    return;
                }

                // CreateSubKey opens the key, creating it if needed. This needs write access to
                // the hive; a failure is logged at debug level only.
                hKeyRadarDebug = hKeyUninstall.CreateSubKey(RadarDebugRegistryPath);
                hKeyRadarDebug?.SetValue(key, value);
            }
            catch (Exception ex)
            {
                Log.Debug($"Unable to accomplish writing {key}. Error: {ex.GetBaseException().Message}");
            }
            finally
            {
                hKeyOneClientDebug?.Dispose();
                hKeyRadarDebug?.Dispose();
                hKeyUninstall?.Dispose();
            }
        }
    }
}

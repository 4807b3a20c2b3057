using System;
using System.Diagnostics;
using System.IO;
using JalviBex.OneClient;
using Microsoft.Win32;
using NLog;

namespace JalviBex.Tools
{
    /// <summary>
    /// Runs the product user interfaces registered by id under HKLM (32-bit view)
    /// <c>{RootRegistry}\OneClient\ui</c>, each a string value holding the path of the program.
    /// </summary>
    public static class OneclientUI
    {
        private static readonly Logger _logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// True when the id is registered and its program exists.
        /// </summary>
        public static bool Exists(string uiId)
        {
            return GetUiPath(uiId) != null;
        }

        /// <summary>
        /// Starts the program of the id through the shell, so a program whose manifest asks for
        /// administrator rights gets the elevation prompt; the callback, if any, gets its exit code.
        /// False when the id is unknown or the start fails.
        /// </summary>
        public static bool Launch(string uiId, string args, Action<int> callback)
        {
            var path = GetUiPath(uiId);
            if (path == null)
            {
                _logger.Warn($"UI '{uiId}' is not registered");
                return false;
            }

            try
            {
                _logger.Info($"Launching UI '{uiId}': {path}");
                var process = new Process
                {
                    StartInfo = new ProcessStartInfo(path, args ?? "") { UseShellExecute = true }
                };

                if (callback != null)
                {
                    process.EnableRaisingEvents = true;
                    process.Exited += (sender, e) =>
                    {
                        var exitCode = process.ExitCode;
                        process.Dispose();
                        callback(exitCode);
                    };
                }

                process.Start();
                if (callback == null)
                {
                    process.Dispose();
                }

                return true;
            }
            catch (Exception ex)
            {
                _logger.Error(ex, $"Failed to launch UI '{uiId}'");
                return false;
            }
        }

        /// <summary>
        /// Starts the program of the id through the desktop shell, so it runs unelevated.
        /// </summary>
        public static bool LaunchUnelevated(string uiId, string args)
        {
            var path = GetUiPath(uiId);
            if (path == null)
            {
                _logger.Warn($"UI '{uiId}' is not registered");
                return false;
            }

            return ExplorerShell.LaunchExecutable(path, args, "", "open", 1);
        }

        private static string GetUiPath(string uiId)
        {
            if (string.IsNullOrEmpty(uiId))
            {
                return null;
            }

            try
            {
                using (var hklm = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32))
                using (var key = hklm.OpenSubKey(Resolvers.RootRegistry + @"\OneClient\ui"))
                {
                    return key?.GetValue(uiId) is string path && File.Exists(path) ? path : null;
                }
            }
            catch (Exception ex)
            {
                _logger.Error(ex, $"Failed to read the path of UI '{uiId}'");
                return null;
            }
        }
    }
}

/*
 * Starts an external process, optionally hidden or elevated, and when it exits passes its exit
 * code to an optional callback and disposes it.
 */
using System;
using System.Diagnostics;

namespace JalviBex.SwupUI.Helpers
{
    internal static class ProcessHelper
    {
        public static void Start(
            string exePath, string arguments = "", Action<int> onExit = null, bool silent = true, bool elevated = false)
        {
            var startInfo = new ProcessStartInfo(exePath, arguments)
            {
                UseShellExecute = elevated,
                Verb = elevated ? "runas" : string.Empty,
                CreateNoWindow = silent,
                WindowStyle = silent ? ProcessWindowStyle.Hidden : ProcessWindowStyle.Normal,
            };

            var process = Process.Start(startInfo);
            process.EnableRaisingEvents = true;
            // Exited is raised on a thread-pool thread when no synchronizing object is set, so
            // onExit must marshal any UI work itself; the exit code is read before Dispose.
            process.Exited += (sender, args) =>
            {
                onExit?.Invoke(process.ExitCode);
                process.Dispose();
            };
        }

        public static void StartElevated(string exePath, string arguments = "", Action<int> onExit = null, bool silent = true)
        {
            Start(exePath, arguments, onExit, silent, elevated: true);
        }
    }
}

/*
 * Starts a process, optionally with the runas verb to request administrator rights, and logs
 * failures instead of throwing them. Win32 error 1223, which the enum names as a cancellation, is
 * logged at Info as a declined elevation. Other failures are logged as errors, and the caller gets
 * no result or process handle.
 */
using System;
using System.Diagnostics;
using NLog;

namespace JalviBex.Wpf.Commands
{
    internal static class ProcessRunner
    {
        private static Logger _logger = LogManager.GetCurrentClassLogger();

        public static void Run(string fileName, string arguments = "", bool asAdmin = false)
        {
            try
            {
                var processInfo = new ProcessStartInfo(fileName)
                {
                    Verb = asAdmin ? "runas" : "",
                    Arguments = arguments
                };
                Process.Start(processInfo);
            }
            catch (System.ComponentModel.Win32Exception ex)
            {
                if (ex.NativeErrorCode == (int) NativeErrorCode.ErrorCancelled)
                {
                    _logger.Info("The elevation of the process was canceled by user");
                    return;
                }

                _logger.Error(ex, "Failed to elevate process");
            }
            catch (Exception e)
            {
                _logger.Error(e, "Failed to launch process");
            }
        }

        /// <summary>
        /// Names the native error code compared in the Win32Exception handler.
        /// </summary>
        enum NativeErrorCode
        {
            ErrorCancelled = 1223
        }
    }
}

/*
 * Relaunches the running executable through the shell's runas verb so it asks for administrator
 * rights, then shuts down the current WPF application. The command is enabled only while the
 * process is not already an administrator. A string parameter becomes the new process's arguments,
 * and the current namespace from Resolvers is appended as a --namespace option. A cancelled
 * elevation prompt is logged at Info and leaves this instance running; other failures are logged
 * as errors.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows;
using JalviBex.OneClient;
using JalviBex.Tools;
using NLog;

namespace JalviBex.Wpf.Commands
{
    public class ElevateCurrentApplicationCommand : RelayCommand
    {
        private static readonly Logger _logger = LogManager.GetCurrentClassLogger();

        private static bool IsAdministrator => GroupMembership.IsAdministrator();

        private static ProcessStartInfo CurrentProcessInfoAsElevated(string args)
        {
            var fileName = Process.GetCurrentProcess().MainModule.FileName;
            _logger.Debug($"Run process '{fileName}' as Administrator");

            // UseShellExecute must be true for the runas verb to take effect.
            var processInfo = new ProcessStartInfo(fileName)
            {
                Verb = "runas",

                UseShellExecute = true
            };

            if (!string.IsNullOrEmpty(args))
            {
                processInfo.Arguments = args;

                _logger.Info($"Process arguments: {processInfo.Arguments}");
            }

            if (!string.IsNullOrEmpty(Resolvers.CurrentNamespace))
            {
                // Appended with +=, so when there are no args the result starts with a space, e.g.
                // " --namespace=x".
                processInfo.Arguments += $" --namespace={Resolvers.CurrentNamespace}";
            }

            return processInfo;
        }

        private static bool CanElevateApplication(object parameter)
        {
            return !IsAdministrator;
        }

        private static void ElevateApplication(object parameter)
        {
            try
            {
                Process.Start(CurrentProcessInfoAsElevated(parameter as string));
                // Reached only if Process.Start returned without throwing, so a cancelled prompt
                // never closes the application.
                Application.Current?.Shutdown();
            }
            catch (Win32Exception ex)
            {
                if (ex.NativeErrorCode == 1223)
                {
                    _logger.Info("The elevation of the process was canceled by user.");
                    return;
                }

                _logger.Error(ex, "Failed to elevate current process.");
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "Failed to elevate current process");
            }
        }

        public ElevateCurrentApplicationCommand() : base(ElevateApplication, CanElevateApplication)
        {
        }
    }
}

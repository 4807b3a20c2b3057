/*
 * Launches the registry-configured executable from FsUi and passes the command parameter as its
 * argument string. The command is enabled only for a non-empty string parameter when that
 * executable exists on disk. The static Execute can also be called directly. It returns false for
 * empty arguments or a failed launch, and it logs the failure.
 */
using System;
using System.Diagnostics;
using System.IO;
using NLog;

namespace JalviBex.Wpf.Commands
{
    public class OpenCommand : RelayCommand
    {
        private static bool CanExecuteOpenCommand(object parameter)
        {
            return !string.IsNullOrEmpty(parameter as string) && File.Exists(FsUi.Executable);
        }

        private static void ExecuteUiCommand(object parameter)
        {
            if (parameter is not string args)
            {
                return;
            }
            
            Execute(args);
        }

        public OpenCommand() : base(ExecuteUiCommand, CanExecuteOpenCommand)
        {
            
        }

        public static bool Execute(string args)
        {
            if (string.IsNullOrEmpty(args))
            {
                return false;
            }
            
            try
            {
                using var proc = new Process();
                proc.StartInfo.FileName = FsUi.Executable;
                proc.StartInfo.Arguments = args;
                // Disposing the Process when the block ends releases its handle but does not stop
                // the started program.
                return proc.Start();
            }
            catch (Exception e)
            {
                _logger.Error(e, $"Failed to launch OpenCommand with arguments '{args}'");
            }

            return false;
        }

        private static readonly Logger _logger = LogManager.GetCurrentClassLogger();
    }
}

/*
 * Launches a fixed program path given at construction and passes the command parameter as its
 * arguments. The command is enabled for a null or string parameter. Shell execution is used, so
 * the path may also name a document or shortcut that Windows opens with its associated program.
 * Launch failures are logged with the path and arguments rather than thrown.
 */
using System;
using System.Diagnostics;
using System.Windows.Input;
using NLog;

namespace JalviBex.Wpf.Commands
{
    public class StartApplicationCommand : ICommand
    {
        public StartApplicationCommand(string path)
        {
            _path = path;
        }
        public event EventHandler CanExecuteChanged
        {
            add => System.Windows.Input.CommandManager.RequerySuggested += value;
            remove => System.Windows.Input.CommandManager.RequerySuggested -= value;
        }

        public bool CanExecute(object parameter)
        {
            return parameter == null || parameter is string;
        }

        public void Execute(object parameter)
        {
            try
            {
                var startInfo = new ProcessStartInfo();
                startInfo.FileName = _path;
                startInfo.Arguments = parameter as string;
                startInfo.UseShellExecute = true;

                Process.Start(startInfo);
            }
            catch (Exception e)
            {
                _logger.Error(e, $"Failed to launch application '{_path}' with args '{parameter as string}'");
            }
        }

        private readonly string _path;
        private static readonly Logger _logger = LogManager.GetCurrentClassLogger();
    }
}

/*
 * Wraps a LateboundManager as a WPF command: CanExecute defers to CanShowHelp, and Execute hands a
 * null or string parameter to ShowHelp as the help context.
 */
using System;
using System.Windows.Input;
using NLog;

namespace JalviBex.Latebound
{
    public class ShowHelpCommand : ICommand
    {
        private static readonly Logger _logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Tied to CommandManager.RequerySuggested, so bound controls re-check CanExecute whenever
        /// WPF suggests a requery.
        /// </summary>
        public event EventHandler CanExecuteChanged
        {
            add => CommandManager.RequerySuggested += value;
            remove => CommandManager.RequerySuggested -= value;
        }

        public ShowHelpCommand(LateboundManager lateboundManager)
        { 
            _lateboundManager = lateboundManager;
        }

        public bool CanExecute(object parameter)
        {
            return  _lateboundManager.CanShowHelp();
        }

        public void Execute(object parameter)
        {
            // A null parameter still reaches ShowHelp as a null context; any other non-string
            // value is only logged.
            if (parameter == null || parameter is string)
            {
                var context = parameter as string;
                _lateboundManager.ShowHelp(context);
            }
            else
            {
                _logger.Warn($"Invalid parameter: {parameter}");
            }
        }

        private readonly LateboundManager _lateboundManager;
    }
}

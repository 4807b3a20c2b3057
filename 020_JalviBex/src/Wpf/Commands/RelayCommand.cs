/*
 * Adapts a synchronous delegate and an optional predicate to WPF's ICommand, and a missing
 * predicate means the command is always enabled. CanExecuteChanged is forwarded to
 * CommandManager.RequerySuggested, so WPF re-queries on its own input events.
 * RaiseCanExecuteChanged forces a re-query of every command, not just this one.
 */
using System;
using System.Windows.Input;

namespace JalviBex.Wpf.Commands
{
    public class RelayCommand : ICommand
    {
        private readonly Action<object> _execute;

        private readonly Predicate<object> _canExecute;

        public RelayCommand(Action<object> execute, Predicate<object> canExecute = null)
        {
            _execute = execute ?? throw new ArgumentNullException(nameof(execute));
            _canExecute = canExecute;
        }

        public bool CanExecute(object parameter) => _canExecute == null || _canExecute(parameter);

        public void Execute(object parameter) => _execute(parameter);

        public event EventHandler CanExecuteChanged
        {
            add => System.Windows.Input.CommandManager.RequerySuggested += value;
            remove => System.Windows.Input.CommandManager.RequerySuggested -= value;
        }

        // A hack to allow RaiseCanExecuteChanged called from outside.

        public void RaiseCanExecuteChanged() => System.Windows.Input.CommandManager.InvalidateRequerySuggested();
    }
}

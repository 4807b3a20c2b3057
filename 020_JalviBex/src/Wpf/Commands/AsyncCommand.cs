/*
 * Wraps an asynchronous delegate as a WPF command that will not start again while a previous run
 * is still in progress. Execute starts ExecuteAsync without awaiting it and routes any failure to
 * the optional error handler. ExecuteAsync sets IsExecuting around the awaited delegate, and a
 * change of that flag is passed to Set together with RaiseCanExecuteChanged, so bound controls are
 * asked to re-query CanExecute.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using JalviBex.Tools;
using JalviBex.Utils;

namespace JalviBex.Wpf.Commands
{
    public class AsyncCommand : NotifyPropertyChangedBase, ICommand
    {
        private bool _isExecuting;

        private readonly Func<object, Task> _execute;

        private readonly Predicate<object> _canExecute;

        private readonly HandleException _errorHandler;

        public AsyncCommand(Func<object, Task> execute, Predicate<object> canExecute = null, HandleException errorHandler = null)
        {
            _execute = execute ?? throw new ArgumentNullException(nameof(execute));
            _canExecute = canExecute;
            _errorHandler = errorHandler;
        }

        public event EventHandler CanExecuteChanged
        {
            add => System.Windows.Input.CommandManager.RequerySuggested += value;
            remove => System.Windows.Input.CommandManager.RequerySuggested -= value;
        }

        public bool IsExecuting
        {
            get => _isExecuting;
            private set => Set(ref _isExecuting, value, RaiseCanExecuteChanged);
        }

        public async Task ExecuteAsync(object parameter)
        {
            if (CanExecute(parameter))
            {
                try
                {
                    IsExecuting = true;
                    await _execute(parameter).ConfigureAwait(true);
                }
                finally
                {
                    // Runs even when the delegate throws, so the command does not stay disabled;
                    // the exception still propagates to the awaiting caller.
                    IsExecuting = false;
                }
            }
        }

        public void RaiseCanExecuteChanged() => System.Windows.Input.CommandManager.InvalidateRequerySuggested();

        public bool CanExecute(object parameter)
        {
            // Blocks re-entry while a run is in flight; with no predicate the command is enabled
            // whenever it is idle.
            return !_isExecuting && (_canExecute?.Invoke(parameter) ?? true);
        }

        /// <summary>
        /// Delegate exceptions reach _errorHandler through FireAndForgetSafeAsync; with no handler
        /// they are silently dropped.
        /// </summary>
        public void Execute(object parameter) => ExecuteAsync(parameter).FireAndForgetSafeAsync(_errorHandler);
    }
}

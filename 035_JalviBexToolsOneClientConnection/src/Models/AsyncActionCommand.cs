/*
 * Wraps an asynchronous delegate as a WPF command that tracks whether it is running and what its
 * last run threw. ExecuteAsync marks the command busy, awaits the delegate, stores any exception
 * instead of letting it escape, and clears the busy flag at the end. CanExecute refuses while
 * busy, and each change of the busy flag asks CommandManager to requery, so bound controls disable
 * and re-enable themselves.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using JalviBex.Tools;

namespace JalviBex.Tools.OneClient.ConnectionChecker.Models
{
    public class AsyncActionCommand : NotifyPropertyChangedBase, IActionCommand
    {
        private readonly Func<object, Task> _execute;
        private readonly Predicate<object> _canExecute;

        private bool _isExecuting = false;
        private Exception _exception;

        public AsyncActionCommand(string name, Func<object, Task> execute, Predicate<object> canExecute = null)
        {
            Name = name;
            _execute = execute;
            _canExecute = canExecute;
        }

        public string Name { get; }
        public bool IsExecuting 
        {
            get => _isExecuting;
            private set => Set(ref _isExecuting, value, () => { RaiseCanExecuteChanged(); });
        }

        public bool IsSuccess => _exception == null;

        public Exception Exception
        {
            get => _exception;
            private set => Set(ref _exception, value, () => RaisePropertyChanged(nameof(IsSuccess)));
        }

        #region ICommand implementation

        public event EventHandler CanExecuteChanged
        {
            add => CommandManager.RequerySuggested += value;
            remove => CommandManager.RequerySuggested -= value;
        }

        public bool CanExecute(object parameter)
        {
            // A busy command is always refused; a missing predicate counts as allowed.
            return !IsExecuting && (_canExecute?.Invoke(parameter) ?? true);
        }

        public void Execute(object parameter)
        {
            // Does not wait for completion; control returns here at the first await inside
            // ExecuteAsync.
            ExecuteAsync(parameter);
        }

        public void RaiseCanExecuteChanged()
        {
            CommandManager.InvalidateRequerySuggested();
        }

        public async void ExecuteAsync(object parameter)
        {
            // Repeats the check because callers may invoke ExecuteAsync directly while a run is
            // still in progress.
            if (!CanExecute(parameter))
            {
                throw new Exception("The command cannot be executed");
            }

            if (_execute == null)
                return;

            try
            {
                IsExecuting = true;
                await _execute(parameter);

                // A successful run clears any earlier failure, so IsSuccess turns true again.
                Exception = null;
            }
            catch (Exception ex)
            {
                // The failure is kept for binding rather than rethrown, so the caller never sees
                // it.
                Exception = ex;
            }
            finally
            {
                // Runs on both paths, so the command always becomes executable again.
                IsExecuting = false;
            }
        }

        #endregion
    }
}

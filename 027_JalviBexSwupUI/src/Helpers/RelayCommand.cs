/*
 * Implements ICommand by delegating execution and availability to supplied callbacks, and exposes
 * the unavailability reason as a bindable property that refreshes whenever WPF requeries commands.
 */
using System;
using System.Windows.Input;
using JalviBex.Tools;

namespace JalviBex.SwupUI.Helpers
{
    internal class RelayCommand : NotifyPropertyChangedBase, ICommand
    {
        private readonly Action<object> _execute;

        private readonly Func<object, CanExecuteInfo> _canExecute;

        public RelayCommand(Action<object> execute, Func<object, CanExecuteInfo> canExecute)
        {
            _execute = execute;
            _canExecute = canExecute;
            // Subscribing to its own CanExecuteChanged turns every RequerySuggested into a
            // PropertyChanged for CannotExecuteReason, so bound reason text updates together with
            // the enabled state.
            CanExecuteChanged += OnCanExecuteChanged;
        }

        private void OnCanExecuteChanged(object sender, EventArgs e)
        {
            RaisePropertyChanged(nameof(CannotExecuteReason));
        }

        public event EventHandler CanExecuteChanged
        {
            // Handlers go straight to CommandManager.RequerySuggested, so availability is
            // re-evaluated when WPF suggests a requery rather than when this class decides.
            add => CommandManager.RequerySuggested += value;
            remove => CommandManager.RequerySuggested -= value;
        }

        public bool CanExecute(object parameter)
        {
            return _canExecute(parameter).CanExecute;
        }

        public void Execute(object parameter)
        {
            _execute(parameter);
        }

        /// <summary>
        /// Evaluated with a null parameter, so it can differ from CanExecute called with a real
        /// parameter.
        /// </summary>
        public string CannotExecuteReason => _canExecute(null).Reason;
    }
}

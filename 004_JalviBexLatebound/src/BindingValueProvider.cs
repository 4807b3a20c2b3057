/*
 * Wraps one object in a Value property that raises PropertyChanged with the name "Value" on every
 * assignment, even when the value is unchanged, so anything bound to Value refreshes.
 */
namespace JalviBex.Latebound
{
    using System.ComponentModel;
    using System.Reflection;

    /// <summary>
    /// Holds a single value and notifies bindings when it changes
    /// </summary>

    internal class BindingValueProvider : INotifyPropertyChanged
    {
        private object _value;
        /// <summary>
        /// Reflection handle for the Value property, shared by all instances.
        /// </summary>
        public static PropertyInfo ValueProperty = typeof(BindingValueProvider).GetProperty("Value");

        public object Value
        {
            get { return _value; }
            set
            {
                _value = value;
                OnPropertyChanged("Value");
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        protected virtual void OnPropertyChanged(string propertyName)
        {
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}

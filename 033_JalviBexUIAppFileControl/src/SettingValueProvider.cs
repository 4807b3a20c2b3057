using System;
using System.Collections.Generic;
using JalviBex.Api;

namespace JalviBex.UI.AppFileControl
{
    /// <summary>
    /// Reads one setting value and remembers it; Refresh re-reads it and raises Refreshed when it
    /// differs from the remembered value, or when nothing was remembered yet.
    /// </summary>
    internal class SettingValueProvider<T> : IRefreshable
    {
        public SettingValueProvider(ISettings settings, string name)
            : this(settings, name, default(T))
        {
        }

        public SettingValueProvider(ISettings settings, string name, T defaultValue)
        {
            _settings = settings;
            _name = name;
            _defaultValue = defaultValue;
        }

        public event Action Refreshed;

        public T GetValue()
        {
            var value = _settings.GetValue(_name, _defaultValue);
            lock (_lock)
            {
                _value = value;
                _hasValue = true;
            }
            return value;
        }

        /// <summary>
        /// Runs on the refresh timer thread while the UI thread may call GetValue, so the
        /// remembered value is swapped under a lock.
        /// </summary>
        public void Refresh()
        {
            var value = _settings.GetValue(_name, _defaultValue);
            bool changed;
            lock (_lock)
            {
                changed = !_hasValue || !EqualityComparer<T>.Default.Equals(_value, value);
                _value = value;
                _hasValue = true;
            }

            if (changed)
            {
                Refreshed?.Invoke();
            }
        }

        private readonly ISettings _settings;
        private readonly string _name;
        private readonly T _defaultValue;
        private readonly object _lock = new object();
        private T _value;
        private bool _hasValue;
    }
}

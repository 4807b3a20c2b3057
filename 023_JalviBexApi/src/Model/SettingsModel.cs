using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading;
using JalviBex.Api;
using JalviBex.Tools;

namespace JalviBex.Settings.Model
{
    /// <summary>
    /// Base of the settings view models: each property marked with SettingNameAttribute reads and
    /// writes the setting of that name (prefixed by the class attribute's name, if any), and
    /// listened settings raise PropertyChanged when they change in the store.
    /// </summary>
    public abstract class SettingsModel : NotifyPropertyChangedBase, IDisposable
    {
        private readonly Dictionary<string, string> _settingNames = new Dictionary<string, string>();
        private readonly Dictionary<string, PropertyInfo> _properties = new Dictionary<string, PropertyInfo>();
        private readonly Dictionary<string, SubscriptionId> _subscriptions = new Dictionary<string, SubscriptionId>();
        private readonly object _lock = new object();
        private readonly SynchronizationContext _context;
        private readonly Thread _thread;

        protected SettingsModel(ISettings settings)
        {
            Settings = settings;
            // Store callbacks arrive on the store's thread; they are handed to the creating
            // thread's context (the UI thread, where pages rebuild bound collections) when it has one.
            _context = SynchronizationContext.Current;
            _thread = Thread.CurrentThread;

            SettingNameAttribute classAttribute = GetType().GetCustomAttribute<SettingNameAttribute>(true);
            var toListen = new List<string>();
            foreach (PropertyInfo property in GetType().GetProperties(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance))
            {
                var attribute = property.GetCustomAttribute<SettingNameAttribute>(true);
                if (attribute == null || _settingNames.ContainsKey(property.Name))
                {
                    continue;
                }

                string fullName = classAttribute != null ? classAttribute.Name + "." + attribute.Name : attribute.Name;
                _settingNames[property.Name] = fullName;
                _properties[property.Name] = property;
                if (attribute.Listen || (classAttribute != null && classAttribute.Listen))
                {
                    toListen.Add(fullName);
                }
            }

            foreach (string fullName in toListen)
            {
                SubscribeForChanges(fullName);
            }
        }

        protected ISettings Settings { get; }

        /// <summary>
        /// Reads the property's setting; a missing one gives the property's DefaultValue, else default(T).
        /// </summary>
        protected T GetPropertySettingValue<T>([CallerMemberName] string propertyName = null)
        {
            T defaultValue = default;
            if (_properties.TryGetValue(propertyName ?? string.Empty, out PropertyInfo property) &&
                property.GetCustomAttribute<DefaultValueAttribute>(true)?.Value is T value)
            {
                defaultValue = value;
            }

            return Settings.GetValue(GetSettingName(propertyName), defaultValue);
        }

        protected void SetPropertySettingValue<T>(T value, [CallerMemberName] string propertyName = null)
        {
            Settings.SetValue(GetSettingName(propertyName), value);
            RaisePropertyChanged(propertyName);
        }

        protected void SetPropertySettingValue<T>(string propertyName, T value)
        {
            SetPropertySettingValue(value, propertyName);
        }

        protected void SetPropertySettingValue(string propertyName, string value)
        {
            Settings.SetValue(GetSettingName(propertyName), value);
            RaisePropertyChanged(propertyName);
        }

        public SettingFlag GetPropertyFlags(string propertyName)
        {
            return Settings.GetFlags(GetSettingName(propertyName), SettingFlag.None);
        }

        /// <summary>
        /// The full setting name of a property that carries SettingNameAttribute.
        /// </summary>
        protected string GetSettingName(string propertyName)
        {
            if (propertyName == null || !_settingNames.TryGetValue(propertyName, out string fullName))
            {
                throw new ArgumentException("Property has no setting name: " + propertyName, nameof(propertyName));
            }

            return fullName;
        }

        /// <summary>
        /// Subscribes a setting by its full name; a name already subscribed is skipped.
        /// </summary>
        protected void SubscribeForChanges(string fullName)
        {
            lock (_lock)
            {
                if (_subscriptions.ContainsKey(fullName))
                {
                    return;
                }

                _subscriptions[fullName] = Settings.Subscribe(fullName, SettingChanged);
            }
        }

        /// <summary>
        /// Called after PropertyChanged was raised for the properties of the changed setting.
        /// </summary>
        protected virtual void OnSettingChanged(string settingName)
        {
        }

        public void Dispose()
        {
            Dispose(true);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (!disposing)
            {
                return;
            }

            lock (_lock)
            {
                foreach (SubscriptionId id in _subscriptions.Values)
                {
                    Settings.Unsubscribe(id);
                }

                _subscriptions.Clear();
            }
        }

        private void SettingChanged(string settingName)
        {
            if (_context != null && Thread.CurrentThread != _thread)
            {
                _context.Post(_ => RaiseSettingChanged(settingName), null);
            }
            else
            {
                RaiseSettingChanged(settingName);
            }
        }

        private void RaiseSettingChanged(string settingName)
        {
            foreach (KeyValuePair<string, string> item in _settingNames)
            {
                if (item.Value == settingName)
                {
                    RaisePropertyChanged(item.Key);
                }
            }

            OnSettingChanged(settingName);
        }
    }
}

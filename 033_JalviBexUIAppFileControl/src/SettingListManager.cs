using System;
using System.Collections.Generic;
using System.Linq;
using JalviBex.Api;

namespace JalviBex.UI.AppFileControl
{
    /// <summary>
    /// Reads and writes one setting that holds a JSON list. Refresh compares the list with the one
    /// the previous refresh saw, so a change made through Add or Remove is reported by the next
    /// refresh.
    /// </summary>
    internal class SettingListManager<T> : IRefreshable
    {
        public SettingListManager(ISettings settings, string name)
            : this(settings, null, name)
        {
        }

        public SettingListManager(ISettings settings, ISettingsRestorer settingsRestorer, string name)
        {
            _settings = settings;
            _settingsRestorer = settingsRestorer;
            _name = name;
        }

        public event Action Refreshed;

        /// <summary>
        /// A missing or null list reads as empty.
        /// </summary>
        public IReadOnlyCollection<T> LoadItems()
        {
            return Load();
        }

        /// <summary>
        /// The item is appended and written only when no stored item matches isSame.
        /// </summary>
        public void Add(T item, Predicate<T> isSame)
        {
            var items = Load();
            if (items.Any(existing => isSame(existing)))
            {
                return;
            }

            items.Add(item);
            _settings.SetValue(_name, items);
        }

        public void AddMultiple(IEnumerable<T> newItems)
        {
            var items = Load();
            items.AddRange(newItems);
            _settings.SetValue(_name, items);
        }

        /// <summary>
        /// Writes only when something was removed; returns how many items were removed.
        /// </summary>
        public int Remove(Predicate<T> match)
        {
            var items = Load();
            var removed = items.RemoveAll(match);
            if (removed > 0)
            {
                _settings.SetValue(_name, items);
            }
            return removed;
        }

        public void RestoreDefaultValue()
        {
            _settingsRestorer.RestoreDefaultValue(_name);
        }

        public void Refresh()
        {
            var items = Load();
            bool changed;
            lock (_lock)
            {
                changed = _lastRefreshed == null || !_lastRefreshed.SequenceEqual(items);
                _lastRefreshed = items;
            }

            if (changed)
            {
                Refreshed?.Invoke();
            }
        }

        public void RefreshWithForcedEvent()
        {
            var items = Load();
            lock (_lock)
            {
                _lastRefreshed = items;
            }
            Refreshed?.Invoke();
        }

        private List<T> Load()
        {
            return _settings.GetValue(_name, new List<T>()) ?? new List<T>();
        }

        private readonly ISettings _settings;
        private readonly ISettingsRestorer _settingsRestorer;
        private readonly string _name;
        private readonly object _lock = new object();
        private List<T> _lastRefreshed;
    }
}

/*
 * Keeps settings in memory: each name maps to an Item that holds an untyped value and its flags,
 * and the typed getters and setters only cast or store that value. Writes are refused for existing
 * items whose flags are ReadOnly or lack CanModify, and reading an absent name throws
 * SettingNotFoundException. Subscriptions are only recorded. No setter raises them, so a caller
 * fires them with InvokeSubscriptionHandlers.
 */
using System;
using System.Collections.Generic;

namespace JalviBex.Api.Stub
{
    public class SettingsProviderStub : ISettingsProvider
    {
        public bool GetBool(string settingName)
        {
            // The getters cast the stored object directly, so the value must have been set through
            // the matching setter. A value set by SetInt32 and read with GetInt64, for example,
            // throws InvalidCastException, because a boxed int does not unbox as long.
            return (bool) GetValueObj(settingName);
        }

        public int GetInt32(string settingName)
        {
            return (int) GetValueObj(settingName);
        }

        public long GetInt64(string settingName)
        {
            return (long) GetValueObj(settingName);
        }

        public double GetDouble(string settingName)
        {
            return (double) GetValueObj(settingName);
        }

        public string GetString(string settingName)
        {
            return (string) GetValueObj(settingName);
        }

        public string GetJson(string settingName)
        {
            return (string) GetValueObj(settingName);
        }

        public SettingFlag GetFlags(string settingName)
        {
            CheckIfSettingPresent(settingName);
            return _items[settingName].Flags;
        }

        public void SetBool(string settingName, bool value)
        {
            SetValue(settingName, value);
        }

        public void SetInt32(string settingName, int value)
        {
            SetValue(settingName, value);
        }

        public void SetInt64(string settingName, long value)
        {
            SetValue(settingName, value);
        }

        public void SetDouble(string settingName, double value)
        {
            SetValue(settingName, value);
        }

        public void SetString(string settingName, string value)
        {
            SetValue(settingName, value);
        }

        public void SetJson(string settingName, string value)
        {
            SetValue(settingName, value);
        }

        /// <summary>
        /// SetFlags bypasses the access check, so a test can make a setting read-only. On a new
        /// name it creates an item that has flags but no value.
        /// </summary>
        public void SetFlags(string settingName, SettingFlag flags)
        {
            if(!_items.ContainsKey(settingName))
            {
                _items[settingName] = new Item();
            }
            _items[settingName].Flags = flags;
        }

        public SubscriptionId Subscribe(string settingName, SettingChangedHandler handler)
        {
            SubscriptionId id = SubscriptionId.NewId();
            var sub = new Subscription(settingName, handler);
            _subscriptions[id] = sub;
            return id;
        }

        public void Unsubscribe(SubscriptionId id)
        {
            _subscriptions.Remove(id);
        }

        public SettingChangedHandler GetSubscriptionHandler(string settingName)
        {
            List<SettingChangedHandler> handlers = GetSubscriptionHandlers(settingName);
            // Returns the first matching handler in dictionary enumeration order, or null when no
            // handler is subscribed.
            return handlers.Count > 0 ? handlers[0] : null;
        }

        public List<SettingChangedHandler> GetSubscriptionHandlers(string settingName)
        {
            var handlers = new List<SettingChangedHandler>();
            foreach(KeyValuePair<SubscriptionId, Subscription> item in _subscriptions)
            {
                if(item.Value.SettingName == settingName)
                {
                    handlers.Add(item.Value.ChangeHandler);
                }
            }
            return handlers;
        }

        /// <summary>
        /// Calls each handler subscribed to the name, synchronously, and returns how many ran, so a
        /// test can simulate a change and check who was notified.
        /// </summary>
        public int InvokeSubscriptionHandlers(string settingName)
        {
            var handlersInvoked = 0;
            foreach(KeyValuePair<SubscriptionId, Subscription> item in _subscriptions)
            {
                if(item.Value.SettingName == settingName)
                {
                    item.Value.ChangeHandler(settingName);
                    ++handlersInvoked;
                }
            }
            return handlersInvoked;
        }

        private class Item
        {
            public SettingFlag Flags { get; set; }
            public object Obj { get; set; }

            public Item()
            {
                // New items default to CanModify, so writes to them pass
                // CheckIfSettingAvailableForChange.
                Flags = SettingFlag.CanModify;
            }
        }

        private class Subscription
        {
            public string SettingName;
            public SettingChangedHandler ChangeHandler;

            public Subscription(string settingName, SettingChangedHandler changeHandler)
            {
                SettingName = settingName;
                ChangeHandler = changeHandler;
            }
        }

        private object GetValueObj(string settingName)
        {
            CheckIfSettingPresent(settingName);
            return _items[settingName].Obj;
        }

        private void SetValue(string settingName, object value)
        {
            // The check runs before the item is created, so a first write to an unknown name is
            // always allowed.
            CheckIfSettingAvailableForChange(settingName);
            if(!_items.ContainsKey(settingName))
            {
                _items[settingName] = new Item();
            }

            _items[settingName].Obj = value;
        }

        private void CheckIfSettingPresent(string settingName)
        {
            if(!_items.ContainsKey(settingName))
            {
                throw new SettingNotFoundException(settingName);
            }
        }

        private void CheckIfSettingAvailableForChange(string settingName)
        {
            if(_items.ContainsKey(settingName))
            {
                // Both tests are needed: flags ReadOnly|CanModify are denied by the first and
                // flags None by the second. Only CanModify without ReadOnly passes.
                if((_items[settingName].Flags & SettingFlag.ReadOnly) == SettingFlag.ReadOnly ||
                   (_items[settingName].Flags & SettingFlag.CanModify) != SettingFlag.CanModify)
                {
                    throw new SettingAccessDeniedException(settingName);
                }
            }
        }

        /// <summary>
        /// Keyed by setting name; after SetFlags, an entry can exist with flags only and a null
        /// value.
        /// </summary>
        private readonly Dictionary<string, Item> _items = new Dictionary<string, Item>();
        private readonly Dictionary<SubscriptionId, Subscription> _subscriptions = new Dictionary<SubscriptionId, Subscription>();
    }
}

using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using NLog;

namespace JalviBex.Api
{
    /// <summary>
    /// Typed access to the settings store of one scope, opened under a client name. Store codes
    /// become the setting exceptions SettingsApi and CachingSettingsApi act on; other failures
    /// become CosmosException.
    /// </summary>
    public sealed class CosmosApi : ISettingsProvider, ISettings, IDisposable
    {
        private static readonly Logger _logger = LogManager.GetCurrentClassLogger();

        private readonly object _lock = new object();
        private readonly Dictionary<SubscriptionId, Subscription> _subscriptions = new Dictionary<SubscriptionId, Subscription>();
        /// <summary>
        /// Created only after the store opened. The generic and defaulted accessors go through it.
        /// </summary>
        private readonly SettingsApi _settings;
        /// <summary>
        /// One delegate for every subscription, kept in a field so native code can call it for as
        /// long as the store is open.
        /// </summary>
        private readonly CosmosDll.ChangedCallback _changedCallback;
        /// <summary>
        /// A null _dll means the store is closed. Unsubscribe and Dispose check it under _lock.
        /// </summary>
        private CosmosDll _dll;
        private IntPtr _handle;

        public CosmosApi(CosmosScope scope, string clientName)
        {
            if (scope == null)
            {
                throw new ArgumentNullException(nameof(scope));
            }

            _dll = new CosmosDll();
            CosmosErrorCode code = _dll.Open(scope.Value, clientName, out _handle);
            if (code != CosmosErrorCode.Success)
            {
                // The caller gets no instance to dispose, so the library is unloaded here before
                // throwing.
                _dll.Dispose();
                _dll = null;
                throw new CosmosException(code, string.Format("Failed to open the {0} settings for {1}: {2}", scope, clientName, code));
            }

            // Assigned before any Subscribe can hand it to the store.
            _changedCallback = OnSettingChanged;
            _settings = new SettingsApi(this);
        }

        public bool GetBool(string settingName)
        {
            // The store passes booleans as int, and any non-zero value is true. For example, 2
            // reads as true.
            Check(_dll.GetBool(_handle, settingName, out int value), settingName);
            return value != 0;
        }

        public int GetInt32(string settingName)
        {
            Check(_dll.GetInt32(_handle, settingName, out int value), settingName);
            return value;
        }

        public long GetInt64(string settingName)
        {
            Check(_dll.GetInt64(_handle, settingName, out long value), settingName);
            return value;
        }

        public double GetDouble(string settingName)
        {
            Check(_dll.GetDouble(_handle, settingName, out double value), settingName);
            return value;
        }

        public string GetString(string settingName)
        {
            Check(_dll.GetString(_handle, settingName, out IntPtr value), settingName);
            // TakeString copies the native string and frees it. A null pointer gives null.
            return _dll.TakeString(value);
        }

        public string GetJson(string settingName)
        {
            Check(_dll.GetJson(_handle, settingName, out IntPtr value), settingName);
            return _dll.TakeString(value);
        }

        public void SetBool(string settingName, bool value)
        {
            // true is written as 1, false as 0.
            Check(_dll.SetBool(_handle, settingName, value ? 1 : 0), settingName);
        }

        public void SetInt32(string settingName, int value)
        {
            Check(_dll.SetInt32(_handle, settingName, value), settingName);
        }

        public void SetInt64(string settingName, long value)
        {
            Check(_dll.SetInt64(_handle, settingName, value), settingName);
        }

        public void SetDouble(string settingName, double value)
        {
            Check(_dll.SetDouble(_handle, settingName, value), settingName);
        }

        public void SetString(string settingName, string value)
        {
            Check(_dll.SetString(_handle, settingName, value), settingName);
        }

        public void SetJson(string settingName, string value)
        {
            Check(_dll.SetJson(_handle, settingName, value), settingName);
        }

        public SettingFlag GetFlags(string settingName)
        {
            Check(_dll.GetFlags(_handle, settingName, out uint flags), settingName);
            // The raw bits are cast, so bits without a named flag are kept.
            return (SettingFlag) flags;
        }

        public SettingFlag GetFlags(string settingName, SettingFlag defaultValue)
        {
            return _settings.GetFlags(settingName, defaultValue);
        }

        public T GetValue<T>(string settingName)
        {
            return _settings.GetValue<T>(settingName);
        }

        public T GetValue<T>(string settingName, T defaultValue)
        {
            return _settings.GetValue(settingName, defaultValue);
        }

        /// <summary>
        /// The only public method of this name: CachingSettingsApi finds it by name when it
        /// replays writes.
        /// </summary>
        public void SetValue<T>(string settingName, T value)
        {
            _settings.SetValue(settingName, value);
        }

        public CosmosConstraint GetConstraints(string settingName)
        {
            Check(_dll.GetConstraints(_handle, settingName, out uint constraints), settingName);
            return (CosmosConstraint) constraints;
        }

        /// <summary>
        /// The SIDs of the users that have settings in the store.
        /// </summary>
        public List<string> ListUsers()
        {
            // There is no setting name for store-wide calls, so errors carry null.
            Check(_dll.ListUsers(_handle, out IntPtr json), null);
            string text = _dll.TakeString(json);
            // Null or empty text gives an empty list, never null.
            return string.IsNullOrEmpty(text) ? new List<string>() : JsonConvert.DeserializeObject<List<string>>(text);
        }

        /// <summary>
        /// Removes the stored value so the default applies again; a value not set counts as done.
        /// </summary>
        public void ResetToDefault(string settingName)
        {
            // NotFound is swallowed so that resetting an unset value succeeds. Every other failure
            // still throws through Check.
            CosmosErrorCode code = _dll.Reset(_handle, settingName);
            if (code != CosmosErrorCode.NotFound)
            {
                Check(code, settingName);
            }
        }

        public SubscriptionId Subscribe(string settingName, SettingChangedHandler handler)
        {
            // The new id is the native context. OnSettingChanged maps it back to the subscription.
            SubscriptionId id = SubscriptionId.NewId();
            lock (_lock)
            {
                // The lock covers both the native call and the insert, so a callback from another
                // thread waits until the entry exists. If the store refuses, Check throws and
                // nothing is recorded.
                Check(_dll.Subscribe(_handle, settingName, _changedCallback, id.ToIntPtr(), out uint nativeId), settingName);
                _subscriptions[id] = new Subscription(nativeId, handler);
            }

            return id;
        }

        public void Unsubscribe(SubscriptionId id)
        {
            lock (_lock)
            {
                // Unknown or already removed ids, and calls after Dispose, are ignored.
                if (_dll == null || !_subscriptions.TryGetValue(id, out Subscription subscription))
                {
                    return;
                }

                // The entry is dropped before the native call, so it is gone even when Unsubscribe
                // fails and Check throws.
                _subscriptions.Remove(id);
                Check(_dll.Unsubscribe(_handle, subscription.NativeId), null);
            }
        }

        public void Dispose()
        {
            lock (_lock)
            {
                if (_dll == null)
                {
                    return;
                }

                // Every native subscription is removed before Close. Their codes are ignored so
                // that disposal always finishes.
                foreach (Subscription subscription in _subscriptions.Values)
                {
                    _dll.Unsubscribe(_handle, subscription.NativeId);
                }

                _subscriptions.Clear();
                // Close runs before the library is unloaded, because Close is library code.
                _dll.Close(_handle);
                _handle = IntPtr.Zero;
                _dll.Dispose();
                _dll = null;
            }
        }

        /// <summary>
        /// Runs on the store's thread; a handler's exception is logged, never handed back to native code.
        /// </summary>
        private void OnSettingChanged(string changedName, IntPtr context)
        {
            try
            {
                Subscription subscription;
                // The lock covers only the lookup. The handler runs outside it, so a slow handler
                // does not hold up Subscribe, Unsubscribe or Dispose on other threads.
                lock (_lock)
                {
                    if (!_subscriptions.TryGetValue(SubscriptionId.FromIntPtr(context), out subscription))
                    {
                        // Changes that arrive for an id already unsubscribed are dropped.
                        return;
                    }
                }

                subscription.Handler?.Invoke(changedName);
            }
            catch (Exception e)
            {
                _logger.Error(e, "Setting change handler failed for " + changedName);
            }
        }

        /// <summary>
        /// Maps store codes to the exceptions callers act on. settingName is null for store-wide
        /// calls.
        /// </summary>
        private static void Check(CosmosErrorCode code, string settingName)
        {
            switch (code)
            {
                case CosmosErrorCode.Success:
                    return;
                case CosmosErrorCode.NotFound:
                    throw new SettingNotFoundException(settingName);
                case CosmosErrorCode.ServerUnreachable:
                    throw new SettingStorageUnreachableException(settingName);
                case CosmosErrorCode.InvalidType:
                    throw new SettingTypeException(settingName);
                default:
                    throw new CosmosException(code, string.Format("Settings store error {0} for {1}", code, settingName));
            }
        }

        private sealed class Subscription
        {
            public Subscription(uint nativeId, SettingChangedHandler handler)
            {
                NativeId = nativeId;
                Handler = handler;
            }

            public uint NativeId { get; }
            public SettingChangedHandler Handler { get; }
        }
    }
}

/*
 * Wraps another ISettings so that reads and writes keep working while its storage is unreachable.
 * Each successful read is copied into one of two concurrent caches, one for values and one for
 * flags. When the inner call throws SettingStorageUnreachableException, the cached copy is
 * returned instead. Writes can be recorded as unsynced cache entries, and TrySynchronize, run
 * before each read and after each successful write, replays them into the inner ISettings.
 * Subscriptions pass straight through.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Reflection;
using NLog;

namespace JalviBex.Api
{
    public sealed class CachingSettingsApi : ISettings
    {
        /// <summary>
        /// When syncFailedSetOperationsWithStorage is false, a write that cannot reach storage is
        /// dropped rather than queued for a later retry.
        /// </summary>
        public CachingSettingsApi(ISettings settingsApi, bool syncFailedSetOperationsWithStorage = true)
        {
            _settingsApi = settingsApi;
            _syncFailedSetOperationsWithStorage = syncFailedSetOperationsWithStorage;
        }


        public SettingFlag GetFlags(string settingName)
        {
            // Pending writes are replayed first, so once storage is reachable again the read below
            // returns a value that was written while it was not.
            TrySynchronize();
            try
            {
                SettingFlag flags = _settingsApi.GetFlags(settingName);
                _flagsCache[settingName] = new CachedSettingValue(flags, synced: true);
                return flags;
            }
            catch(SettingStorageUnreachableException e)
            {
                _logger.Warn(e, "Failed to get setting flags");

                // This overload has no default to fall back on, so a cache miss is reported as not
                // found, with the storage error kept as the inner exception.
                if(!_flagsCache.TryGetValue(settingName, out CachedSettingValue cached))
                {
                    throw new SettingNotFoundException(settingName, "Not found in cache", e);
                }

                return (SettingFlag) cached.Result;
            }
        }

        public SettingFlag GetFlags(string settingName, SettingFlag defaultValue)
        {
            TrySynchronize();
            try
            {
                SettingFlag flags = _settingsApi.GetFlags(settingName, defaultValue);
                _flagsCache[settingName] = new CachedSettingValue(flags, synced: true);
                return flags;
            }
            catch(SettingStorageUnreachableException e)
            {
                _logger.Warn(e, "Failed to get setting flags");

                if(!_flagsCache.TryGetValue(settingName, out CachedSettingValue cached))
                {
                    return defaultValue;
                }

                return (SettingFlag) cached.Result;
            }
        }

        public T GetValue<T>(string settingName)
        {
            TrySynchronize();
            try
            {
                T value = _settingsApi.GetValue<T>(settingName);
                // The cache fills only from successful reads and writes, so the fallback can serve
                // only a value this instance has already seen.
                _settingsCache[settingName] = new CachedSettingValue(value, synced: true);
                return value;
            }
            catch(SettingStorageUnreachableException e)
            {
                _logger.Warn(e, "Failed to get setting value");
                if(!_settingsCache.TryGetValue(settingName, out CachedSettingValue cached))
                {
                    throw new SettingNotFoundException(settingName, "Not found in cache", e);
                }

                return (T) cached.Result;
            }
        }

        public T GetValue<T>(string settingName, T defaultValue)
        {
            TrySynchronize();
            try
            {
                T value = _settingsApi.GetValue<T>(settingName, defaultValue);
                _settingsCache[settingName] = new CachedSettingValue(value, synced: true);
                return value;
            }
            catch(SettingStorageUnreachableException e)
            {
                _logger.Warn(e, "Failed to get setting value");
                if(!_settingsCache.TryGetValue(settingName, out CachedSettingValue cached))
                {
                    return defaultValue;
                }

                return (T) cached.Result;
            }
        }

        public void SetValue<T>(string settingName, T value)
        {
            // The value is recorded as unsynced before the write, so if storage turns out to be
            // unreachable the next TrySynchronize call still delivers it.
            if(_syncFailedSetOperationsWithStorage)
            {
                _settingsCache[settingName] = new CachedSettingValue(value, synced: false);
            }

            try
            {
                _settingsApi.SetValue(settingName, value);
                // Replacing the entry with a synced one stops TrySynchronize from writing it
                // again.
                _settingsCache[settingName] = new CachedSettingValue(value, synced: true);
            }
            catch(SettingStorageUnreachableException e)
            {
                _logger.Warn(e, "Failed to set setting value");
                // Returning here skips TrySynchronize, since storage was just found to be
                // unreachable.
                return;
            }

            // A successful write shows that storage is reachable, so any other pending writes are
            // flushed now.
            TrySynchronize();
        }

        public SubscriptionId Subscribe(string settingName, SettingChangedHandler handler)
        {
            return _settingsApi.Subscribe(settingName, handler);
        }

        public void Unsubscribe(SubscriptionId id)
        {
            _settingsApi.Unsubscribe(id);
        }

        /// <summary>
        /// Replays unsynced value entries. For each one it calls the inner object's generic
        /// SetValue by reflection, with T set to the value's runtime type, or object for null; a
        /// boxed int, for example, becomes SetValue&lt;int&gt;(name, value). Success marks the
        /// entry synced; any failure is logged and the entry waits for the next call. The flags
        /// cache is not walked, because its entries are only ever created synced.
        /// </summary>
        private void TrySynchronize()
        {
            // ToArray takes a point-in-time copy, so other threads can update the dictionary while
            // this loop runs.
            KeyValuePair<string, CachedSettingValue>[] unsynced = _settingsCache.ToArray();
            foreach(KeyValuePair<string, CachedSettingValue> keyValue in unsynced)
            {
                CachedSettingValue cached = keyValue.Value;
                if(cached.Synced)
                {
                    continue;
                }

                MethodInfo   genericSetValue = _settingsApi.GetType().GetMethod("SetValue");
                MethodInfo   setValue        = genericSetValue.MakeGenericMethod(cached.Result?.GetType() ?? typeof(object));

                try
                {
                    setValue.Invoke(_settingsApi, new[] {keyValue.Key, cached.Result});
                    cached.Synced = true;
                }
                catch(Exception e)
                {
                    _logger.Warn(e, "Failed to synchronize settings");
                }
            }
        }

        private readonly ISettings                                              _settingsApi;
        private readonly bool                                                   _syncFailedSetOperationsWithStorage;
        private readonly ConcurrentDictionary<string, CachedSettingValue>       _settingsCache = new ConcurrentDictionary<string, CachedSettingValue>();
        private readonly ConcurrentDictionary<string, CachedSettingValue>       _flagsCache    = new ConcurrentDictionary<string, CachedSettingValue>();
        private static readonly Logger                                          _logger        = LogManager.GetCurrentClassLogger();
    }
}

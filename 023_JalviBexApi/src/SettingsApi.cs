/*
 * Implements the typed ISettings over an ISettingsProvider that stores only bool, Int32, Int64,
 * double, string and JSON text. GetValueImpl chooses a provider getter from the requested type and
 * narrows the result, and SetValueImpl chooses a setter from the value's runtime type and widens
 * it. Any other type travels as JSON through Newtonsoft.Json. The two GetValue overloads differ
 * only in how a missing setting is reported.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using JsonException = Newtonsoft.Json.JsonException;

namespace JalviBex.Api
{
    using NLog = global::NLog.Logger;
    using NLogManager = global::NLog.LogManager;

    public sealed class SettingsApi : ISettings
    {
        public SettingsApi(ISettingsProvider provider)
        {
            _provider = provider ?? throw new ArgumentNullException(nameof(provider));
            // Deserialization errors are logged. Overflow errors are marked handled, so Json.NET
            // continues past the offending member instead of throwing, while any other error still
            // propagates.
            _serialzerSettings = new JsonSerializerSettings
            {
                Error = (sender, e) =>
                {
                    string msg = string.Format("{0} : {1}.{2}", e.ErrorContext.Error.Message,
                        e.ErrorContext.OriginalObject, e.ErrorContext.Member);
                    _logger.Error(msg);
                    if(e.ErrorContext.Error.GetBaseException() is OverflowException)
                    {
                        e.ErrorContext.Handled = true;
                    }
                }
            };
        }

        public T GetValue<T>(string settingName)
        {
            try
            {
                // A null result, such as from null JSON text, becomes default(T), so a struct read
                // from JSON gets its zero value instead of failing to unbox.
                return (T) (GetValueImpl(settingName, typeof(T)) ?? default(T));
            }
            catch(SettingNotFoundException)
            {
                // A nullable T treats a missing setting as null: GetValue<int?> returns null where
                // GetValue<int> throws.
                if(IsNullable(typeof(T)))
                {
                    return default;
                }
                throw;
            }
        }

        public T GetValue<T>(string settingName, T defaultValue)
        {
            try
            {
                return (T)(GetValueImpl(settingName, typeof(T)) ?? default(T));
            }
            catch (SettingNotFoundException)
            {
                // Only not-found is turned into the default; type, access and storage errors still
                // propagate.
                return defaultValue;
            }
        }

        public void SetValue<T>(string settingName, T value)
        {
            SetValueImpl(settingName, value);
        }

        public SubscriptionId Subscribe(string settingName, SettingChangedHandler handler)
        {
            return _provider.Subscribe(settingName, handler);
        }

        public void Unsubscribe(SubscriptionId id)
        {
            _provider.Unsubscribe(id);
        }

        public SettingFlag GetFlags(string settingName)
        {
            return _provider.GetFlags(settingName);
        }

        public SettingFlag GetFlags(string settingName, SettingFlag defaultValue)
        {
            try
            {
                return _provider.GetFlags(settingName);
            }
            catch(SettingNotFoundException)
            {
                return defaultValue;
            }
        }

        /// <summary>
        /// True only for Nullable&lt;T&gt; value types such as int?; reference types give false.
        /// </summary>
        private static bool IsNullable(Type type)
        {
            return Nullable.GetUnderlyingType(type) != null;
        }

        private object GetValueImpl(string settingName, Type type)
        {
            if(type == typeof(bool))
            {
                return _provider.GetBool(settingName);
            }
            if(type == typeof(byte))
            {
                // byte, sbyte, ushort and short are all stored as Int32 and narrowed here on read.
                return (byte) _provider.GetInt32(settingName);
            }
            if(type == typeof(sbyte))
            {
                return (sbyte) _provider.GetInt32(settingName);
            }
            if(type == typeof(ushort))
            {
                return (ushort) _provider.GetInt32(settingName);
            }
            if(type == typeof(short))
            {
                return (short) _provider.GetInt32(settingName);
            }
            if(type == typeof(uint))
            {
                // uint round-trips through Int32 by reinterpreting its bits. SetValueImpl writes
                // 4000000000 as -294967296, and in an unchecked context this cast turns it back
                // into 4000000000; ulong uses the same scheme through Int64.
                return (uint) _provider.GetInt32(settingName);
            }
            if(type == typeof(int))
            {
                return _provider.GetInt32(settingName);
            }
            if(type == typeof(ulong))
            {
                return (ulong) _provider.GetInt64(settingName);
            }
            if(type == typeof(long))
            {
                return _provider.GetInt64(settingName);
            }
            if(type == typeof(double))
            {
                return _provider.GetDouble(settingName);
            }
            if(type == typeof(float))
            {
                // float is stored as double, so it is widened on write and narrowed back here.
                return (float) _provider.GetDouble(settingName);
            }
            if(type == typeof(string))
            {
                return _provider.GetString(settingName);
            }
            // A nullable type is read as its underlying type, so int? is read with GetInt32.
            if(IsNullable(type))
            {
                return GetValueImpl(settingName, Nullable.GetUnderlyingType(type));
            }

            // Every other type, such as a class, a struct or an array, is read as JSON text.
            string json = _provider.GetJson(settingName);
            if(json == null)
            {
                // A null JSON text gives null, which GetValue turns into default for value types.
                return null;
            }

            return JsonConvert.DeserializeObject(json, type, _serialzerSettings);
        }

        private void SetValueImpl(string settingName, object value)
        {
            // Matching is on the boxed runtime type, so a value passed as object is stored
            // according to what it actually holds; null matches none of the typed cases.
            switch(value)
            {
                case bool val:
                    _provider.SetBool(settingName, val);
                    break;
                case byte val:
                    _provider.SetInt32(settingName, val);
                    break;
                case sbyte val:
                    _provider.SetInt32(settingName, val);
                    break;
                case ushort val:
                    _provider.SetInt32(settingName, val);
                    break;
                case short val:
                    _provider.SetInt32(settingName, val);
                    break;
                case uint val:
                    _provider.SetInt32(settingName, (int) val);
                    break;
                case int val:
                    _provider.SetInt32(settingName, val);
                    break;
                case ulong val:
                    _provider.SetInt64(settingName, (long)val);
                    break;
                case long val:
                    _provider.SetInt64(settingName, val);
                    break;
                case float val:
                    _provider.SetDouble(settingName, val);
                    break;
                case double val:
                    _provider.SetDouble(settingName, val);
                    break;
                case string val:
                    _provider.SetString(settingName, val);
                    break;
                default:
                    // A byte array is copied into a List<byte> and dispatched again, so it is
                    // written as a JSON array of numbers instead of the base64 string Json.NET
                    // produces for byte[].
                    if(value != null && value.GetType().IsArray && value.GetType().GetElementType() == typeof(byte))
                    {
                        var listOfValues = new List<byte>();
                        listOfValues.AddRange(value as byte[]);
                        SetValueImpl(settingName, listOfValues);
                    }
                    else
                    {
                        // null also lands here and is written as the JSON text null.
                        _provider.SetJson(settingName, JsonConvert.SerializeObject(value));
                    }

                    break;
            }
        }

        

        private static NLog _logger = NLogManager.GetCurrentClassLogger();

        private readonly ISettingsProvider     _provider;
        private readonly JsonSerializerSettings  _serialzerSettings;

    }
}

/*
 * Signals that a setting does not exist. SettingsApi turns it into the default value where one is
 * given, and CachingSettingsApi throws it when neither storage nor the cache holds the setting.
 */
using System;
using System.Runtime.Serialization;

namespace JalviBex.Api
{
    [Serializable]
    public class SettingNotFoundException : SettingException
    {
        public SettingNotFoundException(string settingName)
        : base(settingName) {}

        public SettingNotFoundException(string settingName, string message)
        : base(settingName, message) {}

        public SettingNotFoundException(string settingName, Exception inner)
        : base(settingName, inner) {}

        public SettingNotFoundException(string settingName, string message, Exception inner)
        : base(settingName, message, inner) {}

        protected SettingNotFoundException(SerializationInfo info, StreamingContext context)
        : base(info, context) {}
    }
}

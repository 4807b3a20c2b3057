/*
 * Signals that setting storage could not be reached. CachingSettingsApi catches exactly this type
 * to fall back on cached values or to keep a failed write pending; other exception types pass
 * through it unchanged.
 */
using System;
using System.Runtime.Serialization;

namespace JalviBex.Api
{
    [Serializable]
    public class SettingStorageUnreachableException : SettingException
    {
        public SettingStorageUnreachableException(string settingName)
        : base(settingName) {}

        public SettingStorageUnreachableException(string settingName, string message)
        : base(settingName, message) {}

        public SettingStorageUnreachableException(string settingName, Exception inner)
        : base(settingName, inner) {}

        public SettingStorageUnreachableException(string settingName, string message, Exception inner)
        : base(settingName, message, inner) {}

        protected SettingStorageUnreachableException(SerializationInfo info, StreamingContext context)
        : base(info, context) {}
    }
}

/*
 * Signals a setting of the wrong type. Unlike the sibling exceptions, the constructors without a
 * message use "Invalid setting type" instead of naming the setting, though SettingName is still
 * set.
 */
using System;
using System.Runtime.Serialization;

namespace JalviBex.Api
{
    [Serializable]
    public class SettingTypeException : SettingException
    {
        public SettingTypeException(string settingName)
        : base(settingName, "Invalid setting type") {}

        public SettingTypeException(string settingName, string message)
        : base(settingName, message) {}

        public SettingTypeException(string settingName, Exception inner)
        : base(settingName, "Invalid setting type", inner) {}

        public SettingTypeException(string settingName, string message, Exception inner)
        : base(settingName, message, inner) {}

        protected SettingTypeException(SerializationInfo info, StreamingContext context)
        : base(info, context) {}
    }
}

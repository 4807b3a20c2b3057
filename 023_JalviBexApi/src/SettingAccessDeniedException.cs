/*
 * Signals that a setting may not be written, as SettingsProviderStub reports for items that are
 * read-only or lack CanModify. Each constructor only forwards to SettingException, including the
 * protected serialization constructor.
 */
using System;
using System.Runtime.Serialization;

namespace JalviBex.Api
{
    [Serializable]
    public class SettingAccessDeniedException : SettingException
    {
        public SettingAccessDeniedException(string settingName)
        : base(settingName) {}

        public SettingAccessDeniedException(string settingName, string message)
        : base(settingName, message) {}

        public SettingAccessDeniedException(string settingName, Exception inner)
        : base(settingName, inner) {}

        public SettingAccessDeniedException(string settingName, string message, Exception inner)
        : base(settingName, message, inner) {}

        protected SettingAccessDeniedException(SerializationInfo info, StreamingContext context)
        : base(info, context) {}
    }
}

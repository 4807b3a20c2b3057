/*
 * Base exception for setting errors; it carries the name of the setting involved and keeps that
 * name across serialization.
 */
using System;
using System.Runtime.Serialization;

namespace JalviBex.Api
{
    [Serializable]
    public class SettingException : Exception
    {
        /// <summary>
        /// Without a message, the text names the setting, for example "Setting name: Volume".
        /// </summary>
        public SettingException(string settingName)
        : base("Setting name: " + settingName)
        {
            SettingName = settingName;
        }

        public SettingException(string settingName, string message)
        : base(message)
        {
            SettingName = settingName;
        }

        public SettingException(string settingName, Exception inner)
        : base("Setting name: " + settingName, inner)
        {
            SettingName = settingName;
        }

        public SettingException(string settingName, string message, Exception inner)
        : base(message, inner)
        {
            SettingName = settingName;
        }

        /// <summary>
        /// Restores SettingName from the entry that GetObjectData writes; both sides must use the
        /// same "SettingName" key.
        /// </summary>
        protected SettingException(SerializationInfo info, StreamingContext context)
        : base(info, context)
        {
            if(info == null)
            {
                throw new ArgumentNullException(nameof(info));
            }
            SettingName = info.GetString("SettingName");
        }

        public string SettingName { get; }
        

        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            if(info == null)
            {
                throw new ArgumentNullException(nameof(info));
            }
            // Stores the name next to the base Exception data, so a deserialized copy still
            // reports which setting failed.
            info.AddValue("SettingName", SettingName);
            base.GetObjectData(info, context);
        }
    }
}

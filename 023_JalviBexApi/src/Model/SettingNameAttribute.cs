using System;

namespace JalviBex.Settings.Model
{
    /// <summary>
    /// Maps a SettingsModel property to a setting. On a class the name is the prefix of every
    /// property's setting name. Listen subscribes the setting, so a change in the store raises
    /// PropertyChanged for the property.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Property)]
    public sealed class SettingNameAttribute : Attribute
    {
        public SettingNameAttribute(string name)
        {
            Name = name;
        }

        public string Name { get; }

        public bool Listen { get; set; }
    }
}

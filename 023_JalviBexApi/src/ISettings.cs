/*
 * Typed access to named settings, their flags and change notifications. SettingsApi implements it
 * over an ISettingsProvider, and CachingSettingsApi wraps another instance to add a cache.
 */
namespace JalviBex.Api
{
    public interface ISettings
    {
        T                GetValue<T>(string settingName);
        T                GetValue<T>(string settingName, T defaultValue);
        void             SetValue<T>(string settingName, T value);
        SubscriptionId   Subscribe(string settingName, SettingChangedHandler handler);
        void             Unsubscribe(SubscriptionId id);
        SettingFlag      GetFlags(string settingName);
        SettingFlag      GetFlags(string settingName, SettingFlag defaultValue);
    }
}

/*
 * Storage backend with one getter and one setter for each stored kind: bool, Int32, Int64, double,
 * plain string and JSON text. SettingsApi maps every other CLR type onto these, and
 * SettingsProviderStub implements them in memory. Through this interface, flags can only be read.
 */
namespace JalviBex.Api
{
    public interface ISettingsProvider
    {
        bool           GetBool(string settingName);
        int            GetInt32(string settingName);
        long           GetInt64(string settingName);
        double         GetDouble(string settingName);
        string         GetString(string settingName);
        string         GetJson(string settingName);
        void           SetBool(string settingName, bool value);
        void           SetInt32(string settingName, int value);
        void           SetInt64(string settingName, long value);
        void           SetDouble(string settingName, double value);
        void           SetString(string settingName, string value);
        void           SetJson(string settingName,   string value);
        SubscriptionId Subscribe(string settingName, SettingChangedHandler handler);
        void           Unsubscribe(SubscriptionId id);
        SettingFlag    GetFlags(string settingName);
    }
}

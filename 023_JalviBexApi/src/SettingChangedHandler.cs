/*
 * Callback that receives the name of the setting that changed.
 */
namespace JalviBex.Api
{
    public delegate void SettingChangedHandler(string settingName);
}

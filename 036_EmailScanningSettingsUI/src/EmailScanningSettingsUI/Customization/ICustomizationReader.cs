/*
 * Looks up localized strings with a fallback value, and named style constants.
 */
namespace EmailScanningSettingsUI.Customization
{
    interface ICustomizationReader
    {
        string GetString(string package, string name, string defaultValue);
        string GetStyleConstant(string name);
    }
}

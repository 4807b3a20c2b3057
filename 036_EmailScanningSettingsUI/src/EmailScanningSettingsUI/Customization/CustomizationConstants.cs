/*
 * Package path and style-constant name used for customization lookups.
 */
namespace EmailScanningSettingsUI.Customization
{
    static class CustomizationConstants
    {
        public const string Package = "Localization\\spam-control-ui";
        public const string TitleBarIcon = "TITLE_BAR_ICON";
    }
}

/*
 * The proxy counts as enabled when the mode is not "never" and the URL is non-empty.
 */
namespace JalviBex.SwupUI
{
    static class SwupPmProxySettingsExtensions
    {
        public static bool IsPmProxyEnabled(this ISwupPmProxySettings swupPmProxySettings) => swupPmProxySettings.UsePmProxy != "never" && !string.IsNullOrEmpty(swupPmProxySettings.PmProxyUrl);
    }
}

/*
 * Adds a GetJson overload to SpApi that returns the given default when the setting is not found.
 * Other errors propagate.
 */
using JalviBex.Api;

namespace EmailScanningSettingsUI
{
    public static class SpApiExtensions
    {
        public static string GetJson(this SpApi spApi, string name, string defaultValue)
        {
            try
            {
                return spApi.GetJson(name);
            }
            catch (SpApiException e) when (e.StatusCode == SpApiStatusCode.NotFound)
            {
                return defaultValue;
            }
        }
    }
}

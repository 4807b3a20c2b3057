/*
 * Adds a JSON getter to SpApi that returns a default value, instead of throwing, for one status
 * code.
 */
using JalviBex.Api;

namespace JalviBex.EmailScanningSettings.UI
{
    public static class SpApiExtensions
    {
        public static string GetJson(this SpApi spApi, string name, string defaultValue)
        {
            try
            {
                return spApi.GetJson(name);
            }
            catch (SpApiException ex)
            {
                if ((uint) ex.StatusCode == 0x80000004)
                    return defaultValue;
                // Any other SpApiException is rethrown.
                throw;
            }
        }
    }
}

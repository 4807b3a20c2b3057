/*
 * Parses a JSON array of strings into a string array; for example, "[]" becomes an empty array.
 */
using Newtonsoft.Json;

namespace EmailScanningSettingsUI
{
    public static class JsonExtensions
    {
        public static string[] ToStringArray(this string json)
        {
            return JsonConvert.DeserializeObject<string[]>(json);
        }
    }
}

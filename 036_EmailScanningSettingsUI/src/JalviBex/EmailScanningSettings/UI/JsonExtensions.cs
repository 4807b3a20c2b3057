/*
 * Parses a JSON array of strings into string[]; malformed JSON throws.
 */
using Newtonsoft.Json;

namespace JalviBex.EmailScanningSettings.UI
{
    public static class JsonExtensions
    {
        public static string[] ToStringArray(this string json)
        {
            return JsonConvert.DeserializeObject<string[]>(json);
        }
    }
}

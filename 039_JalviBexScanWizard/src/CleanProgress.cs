/*
 * Holds cleaning progress counts read from JSON. Each property maps to a snake_case key through
 * JsonProperty, and ScanningTaskData copies these counts into its unsigned counters.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;


namespace JalviBex.ScanWizard
{
    public class CleanProgress
    {
        [JsonProperty("cleaned")]
        public int Cleaned { get; set; }
        [JsonProperty("failed")]
        public int Failed { get; set; }
        [JsonProperty("percent_done")]
        public int Percentage { get; set; }
        [JsonProperty("processed")]
        public int Processed { get; set; }
        [JsonProperty("total")]
        public int Total { get; set; }
    }
}

/*
 * Defines the shapes that scan progress and scan completion messages take in JSON. Newtonsoft's
 * JsonProperty attributes map the lowercase JSON keys onto the C# property names.
 */
using Newtonsoft.Json;

namespace JalviBex.ScanWizard.View
{
    /// <summary>
    /// Progress of scan.
    /// </summary>
    public class ScanProgress
    {
        [JsonProperty("infections")]
        public int InfectionCount { get; set; }
        [JsonProperty("item")]
        public string FullFilename { get; set; }
        [JsonProperty("percentage")]
        public int Percentage { get; set; }
        /// <summary>
        /// The JSON key "scanned" fills TotalItemCount here, but in ScanDone the same key fills
        /// ScannedCount.
        /// </summary>
        [JsonProperty("scanned")]
        public int TotalItemCount { get; set; }
        [JsonProperty("type")]
        public TargetType ScanType { get; set; }
    }

    /// <summary>
    /// Result of scan.
    /// </summary>
    public class ScanDone
    {
        [JsonProperty("infections")]
        public int InfectionCount { get; set; }
        /// <summary>
        /// Deserialized into the ScanResult type from the JalviBex.Api namespace.
        /// </summary>
        [JsonProperty("result")]
        public JalviBex.Api.ScanResult Result { get; set; }
        [JsonProperty("scanned")]
        public int ScannedCount { get; set; }
    }
}

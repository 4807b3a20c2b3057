/*
 * Maps a vault's JSON fields: enabled flag, numeric id, paths, report-only flag and trusted
 * applications, with both lists exposed read-only.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace JalviBex.UI.AppFileControl.Model
{
    internal class VaultInfo
    {
        [JsonProperty("enabled")]
        public bool IsEnabled { get; set; }

        [JsonProperty("id")]
        public long Id { get; set; }

        [JsonProperty("paths")]
        public IReadOnlyList<string> Paths { get; set; }

        [JsonProperty("report_only")]
        public bool IsReportOnly { get; set; }

        [JsonProperty("trusted_applications")]
        public IReadOnlyList<string> TrustedApplications { get; set; }
    }
}

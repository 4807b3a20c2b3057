/*
 * Deserialized component record with path, description and version; no defaults, so keys missing
 * from the JSON leave null strings.
 */
using Newtonsoft.Json;
using System;

namespace JalviBex.UI.SoftwareUpdater.BlockingProcesses.Model
{
    public class Component
    {
        [JsonProperty("path")]
        public string Path { get; set; }

        [JsonProperty("description")]
        public string Description { get; set; }

        [JsonProperty("version")]
        public string Version { get; set; }
    }
}

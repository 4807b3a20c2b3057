/*
 * One JSON config entry: type and path come from the file, and ParentPath is assigned afterwards.
 */
using System.Runtime.CompilerServices;
using Newtonsoft.Json;

namespace JalviBex.Latebound
{
    class ConfigItem
    {
        [JsonProperty("type")]
        public string Type { get; set; }

        [JsonProperty("path")]
        public string Path { get; set; }

        public string ParentPath { get; set; }

    }
}

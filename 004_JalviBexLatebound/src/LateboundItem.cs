/*
 * A value-type pair of a type string and a path, read from JSON.
 */
using Newtonsoft.Json;

namespace JalviBex.Latebound
{
    internal struct LateboundItem
    {
        [JsonProperty("type")]
        public string Type { get; set; }

        [JsonProperty("path")]
        public string Path { get; set; }
    }
}

/*
 * Help settings read from JSON: a base string and a read-only topics lookup keyed by context.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace JalviBex.Latebound
{
    internal struct HelpConfig
    {
        [JsonProperty("base")]
        public string Base { get; set; }

        [JsonProperty("topics")]
        public IReadOnlyDictionary<string /* context */, string /* subfolder */> Topics { get; set; }
    }
}

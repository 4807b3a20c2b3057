/*
 * Identifies a patch by string id and integer region read from JSON.
 */
using Newtonsoft.Json;

namespace JalviBex.UI.SoftwareUpdater.BlockingProcesses.Model
{
    public class PatchSpecifier
    {
        [JsonProperty("id")]
        public string Id { get; set; }

        [JsonProperty("region")]
        public int Region { get; set; }

        /// <summary>
        /// Returns only the id, so the region is not part of the text.
        /// </summary>
        public override string ToString()
        {
            return Id;
        }
    }
}

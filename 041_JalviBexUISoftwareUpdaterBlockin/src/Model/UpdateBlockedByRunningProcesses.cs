/*
 * Links a patch specifier to the components it lists from JSON; both default to empty objects when
 * their keys are absent.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace JalviBex.UI.SoftwareUpdater.BlockingProcesses.Model
{
    public class UpdateBlockedByRunningProcesses
    {
        [JsonProperty("patch_specifier")]
        public PatchSpecifier PatchSpecifier { get; set; } = new PatchSpecifier();

        [JsonProperty("components")]
        public List<Component> Components { get; set; } = new List<Component>();
    }
}

/*
 * Pairs a patch specifier with a display name read from JSON; both default to non-null values when
 * their keys are absent.
 */
using Newtonsoft.Json;

namespace JalviBex.UI.SoftwareUpdater.BlockingProcesses.Model
{
    public class MissingUpdate
    {
        [JsonProperty("patch_specifier")]
        public PatchSpecifier PatchSpecifier { get; set; } = new PatchSpecifier();

        [JsonProperty("user_friendly_update_name")]
        public string UserFriendlyUpdateName { get; set; } = "";
    }
}

/*
 * Holds one entry of the Packages setting in UpdatesViewModel, with Newtonsoft.Json mapping the
 * status, install, download and subscription times and the title from snake_case JSON fields.
 */
using Newtonsoft.Json;

namespace JalviBex.UI.Settings.ViewModel
{
    internal class Guts2Package
    {
        [JsonProperty("status")]
        public uint Status { get; set; }

        [JsonProperty("time_installed")]
        public long TimeInstalled { get; set; }

        [JsonProperty("time_downloaded")]
        public long TimeDownloaded { get; set; }

        [JsonProperty("time_subscribed")]
        public long TimeSubscribed { get; set; }

        [JsonProperty("title")]
        public string Title { get; set; }
    }
}

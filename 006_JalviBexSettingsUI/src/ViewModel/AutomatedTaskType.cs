using System.Collections.Generic;
using Newtonsoft.Json;

namespace JalviBex.Settings.UI.ViewModel
{
    /// <summary>
    /// Params are kept as plain strings; TaskParameter gives them meaning by task name and
    /// position.
    /// </summary>
    public class AutomatedTaskType
    {
        /// <summary>
        /// Name of the task type. This is the string sent up to the cloud
        /// </summary>
        [JsonProperty("name")]
        public string Name { get; set; } = string.Empty;

        /// <summary>
        /// Task parameters will be sent as parameters to the corresponding command code
        /// Settings API value is a simple array
        /// </summary>
        [JsonProperty("params")]
        public List<string> Params { get; set; } = new List<string>();

        public override string ToString()
        {
            return Name;
        }
    }
}

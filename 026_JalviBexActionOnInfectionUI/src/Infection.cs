/*
 * JSON model of the infection passed on the command line and read by ProgramOptions. String
 * properties start empty and Available starts as an empty list. Keys missing from the JSON
 * therefore leave these values in place instead of null.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace JalviBex.ActionOnInfectionUI
{
    [JsonObject(MemberSerialization.OptIn)]
    public class Infection
    {
        [JsonProperty("infection_type")]
        public InfectionType InfectionType { get; set; }

        [JsonProperty("alert_type")]
        public AlertType AlertType { get; set; }

        [JsonProperty("object_type")]
        public ObjectType ObjectType { get; set; }

        [JsonProperty("read_only")]
        public bool ReadOnly { get; set; }

        [JsonProperty("recommended")]
        public Action Recommended { get; set; }

        [JsonProperty("file_name")]
        public string FileName { get; set; } = "";

        [JsonProperty("location")]
        public string Location { get; set; } = "";

        [JsonProperty("threat")]
        public string Threat { get; set; } = "";

        /// <summary>
        /// Available is read through SingleOrArrayConverter. MainWindowViewModel lists its entries
        /// after Recommended.
        /// </summary>
        [JsonProperty("available")]
        [JsonConverter(typeof(SingleOrArrayConverter<Action>))]
        public List<Action> Available { get; set; } = new List<Action>();
    }
}

/*
 * Names infection kinds as they appear in JSON: Json.NET reads and writes each member as its
 * EnumMember string, so a member can be renamed without changing the JSON, while editing a string
 * changes what is read and written.
 */
using System.Runtime.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace JalviBex.ActionOnInfectionUI
{
    [JsonConverter(typeof(StringEnumConverter))]
    public enum InfectionType
    {
        [EnumMember(Value = "undefined")] Undefined,
        [EnumMember(Value = "virus")] Virus,
        [EnumMember(Value = "spyware")] Spyware,
        [EnumMember(Value = "riskware")] Riskware,
        [EnumMember(Value = "content_type")] ContentType,
        [EnumMember(Value = "deepguard")] DeepGuard,
        [EnumMember(Value = "deepguard_exploit")]
        DeepGuardExploit,
        [EnumMember(Value = "deepguard_ransomware")]
        DeepGuardRansomware
    }
}

/*
 * Names the actions that ReturnCodeSetter.SelectAction maps to exit codes; Json.NET reads and
 * writes each member as the lowercase string in its EnumMember attribute rather than as a number.
 */
using System.Runtime.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace JalviBex.ActionOnInfectionUI
{
    [JsonConverter(typeof(StringEnumConverter))]
    public enum Action
    {
        [EnumMember(Value = "unknown")] Unknown,
        [EnumMember(Value = "none")] None,
        [EnumMember(Value = "delete")] Delete,
        [EnumMember(Value = "disinfect")] Disinfect,
        [EnumMember(Value = "quarantine")] Quarantine,
        [EnumMember(Value = "rename")] Rename,
        [EnumMember(Value = "block")] Block,
        [EnumMember(Value = "exclude")] Exclude
    }
}

/*
 * Names object kinds, which Json.NET reads and writes as the lowercase strings in their EnumMember
 * attributes.
 */
using System.Runtime.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace JalviBex.ActionOnInfectionUI
{
    [JsonConverter(typeof(StringEnumConverter))]
    public enum ObjectType
    {
        [EnumMember(Value = "undefined")] Undefined,
        [EnumMember(Value = "file")] File,
        [EnumMember(Value = "system")] System
    }
}

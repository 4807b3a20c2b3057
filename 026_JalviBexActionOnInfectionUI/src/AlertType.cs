/*
 * Names alert kinds, which Json.NET reads and writes as their EnumMember strings; Undefined, value
 * 0, is the default.
 */
using System.Runtime.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace JalviBex.ActionOnInfectionUI
{
    [JsonConverter(typeof(StringEnumConverter))]
    public enum AlertType
    {
        [EnumMember(Value = "undefined")] Undefined,
        [EnumMember(Value = "oas")] Oas,
        [EnumMember(Value = "wts")] Wts,
        [EnumMember(Value = "deepguard")] DeepGuard
    }
}

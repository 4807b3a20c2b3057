/*
 * Defines two status vocabularies for radar products: a detailed one that separates work stages
 * from error kinds, and a coarse one. The StringEnumConverter on each enum makes Newtonsoft write
 * a member as its EnumMember text rather than its number. For example, ErrorNoData becomes
 * "error_no_data", and the converter maps that text back to the member when reading.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace JalviBex.RadarTools.Entities
{
    [JsonConverter(typeof(StringEnumConverter))]
    enum RadarProductDetailedStatus
    {
        /// <summary>
        /// Unknown is 0, so a field that is never set or default(RadarProductDetailedStatus)
        /// serializes as "unknown".
        /// </summary>
        [System.Runtime.Serialization.EnumMember(Value = "unknown")]
        Unknown = 0,
        [System.Runtime.Serialization.EnumMember(Value = "ok")]
        Ok = 1,
        [System.Runtime.Serialization.EnumMember(Value = "collecting")]
        Collecting = 2,
        [System.Runtime.Serialization.EnumMember(Value = "checking")]
        Checking = 3,
        /// <summary>
        /// Collecting, Checking and Sending are stages of work in progress, and the error_ members
        /// from 5 to 14 each name a failure kind.
        /// </summary>
        [System.Runtime.Serialization.EnumMember(Value = "sending")]
        Sending = 4,
        [System.Runtime.Serialization.EnumMember(Value = "error_updates")]
        ErrorUpdates = 5,
        [System.Runtime.Serialization.EnumMember(Value = "error_software")]
        ErrorSoftware = 6,
        [System.Runtime.Serialization.EnumMember(Value = "error_timeout")]
        ErrorTimeout = 7,
        [System.Runtime.Serialization.EnumMember(Value = "error_other")]
        ErrorOther = 8,
        [System.Runtime.Serialization.EnumMember(Value = "error_sending")]
        ErrorSending = 9,
        [System.Runtime.Serialization.EnumMember(Value = "error_serializing")]
        ErrorSerializing = 10,
        [System.Runtime.Serialization.EnumMember(Value = "error_no_data")]
        ErrorNoData = 11,
        [System.Runtime.Serialization.EnumMember(Value = "error_enabling")]
        ErrorEnabling = 12,
        [System.Runtime.Serialization.EnumMember(Value = "error_dotnet")]
        ErrorDotNet = 13,
        [System.Runtime.Serialization.EnumMember(Value = "error_exit_code")]
        ErrorExitCode = 14,
        /// <summary>
        /// The Value string is the JSON contract, so changing it changes what is written and read,
        /// while renaming the C# member does not.
        /// </summary>
        [System.Runtime.Serialization.EnumMember(Value = "subscription_expired")]
        SubscriptionExpired = 15,
        [System.Runtime.Serialization.EnumMember(Value = "disabled")]
        Disabled = 16
    }

    /// <summary>
    /// This enum shares the strings "unknown", "ok" and "disabled" with RadarProductDetailedStatus,
    /// but Disabled is 5 here and 16 there. Cast between the two enums by name, not by number.
    /// </summary>
    [JsonConverter(typeof(StringEnumConverter))]
    enum RadarProductStatus
    {
        [System.Runtime.Serialization.EnumMember(Value = "unknown")]
        Unknown = 0,
        [System.Runtime.Serialization.EnumMember(Value = "ok")]
        Ok = 1,
        [System.Runtime.Serialization.EnumMember(Value = "not_scanned")]
        NotScanned = 2,
        [System.Runtime.Serialization.EnumMember(Value = "scanning")]
        Scanning = 3,
        [System.Runtime.Serialization.EnumMember(Value = "error")]
        Error = 4,
        [System.Runtime.Serialization.EnumMember(Value = "disabled")]
        Disabled = 5
    }
}

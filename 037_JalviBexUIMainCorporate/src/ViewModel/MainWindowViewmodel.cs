/*
 * Two enums for a radar product: an overall status and a detailed status. Each is written to and
 * read from JSON by Newtonsoft.Json as the lower-case strings in its EnumMember attributes, not as
 * numbers.
 */
using JalviBex.UI.Main.Corporate.ViewModel.Status;
using NLog;
using System.Runtime.Serialization;
using System.Windows;
using Newtonsoft.Json;

namespace JalviBex.UI.Main.Corporate.ViewModel
{
    /// <summary>
    /// Serialized as the EnumMember strings, so JSON with "not_scanned" maps to NotScanned; a
    /// string that matches no value fails deserialization.
    /// </summary>
    [JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))]
    public enum RadarProductStatus
    {
        [EnumMember(Value = "unknown")]
        Unknown,
        [EnumMember(Value = "ok")]
        Ok,
        [EnumMember(Value = "not_scanned")]
        NotScanned,
        [EnumMember(Value = "scanning")]
        Scanning,
        [EnumMember(Value = "error")]
        Error,
        [EnumMember(Value = "disabled")]
        Disabled
    }

    /// <summary>
    /// Most members are error variants; their wire names all begin with "error_", while
    /// SubscriptionExpired and Disabled keep their own spellings.
    /// </summary>
    [JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))]
    public enum RadarProductDetailedStatus
    {
        [EnumMember(Value = "unknown")]
        Unknown,
        [EnumMember(Value = "ok")]
        Ok,
        [EnumMember(Value = "collecting")]
        Collecting,
        [EnumMember(Value = "checking")]
        Checking,
        [EnumMember(Value = "sending")]
        Sending,
        /// <summary>
        /// Multi-word names take snake_case on the wire, e.g. ErrorUpdates is "error_updates".
        /// </summary>
        [EnumMember(Value = "error_updates")]
        ErrorUpdates,
        [EnumMember(Value = "error_software")]
        ErrorSoftware,
        [EnumMember(Value = "error_timeout")]
        ErrorTimeout,
        [EnumMember(Value = "error_other")]
        ErrorOther,
        [EnumMember(Value = "error_sending")]
        ErrorSending,
        [EnumMember(Value = "error_serializing")]
        ErrorSerializing,
        [EnumMember(Value = "error_no_data")]
        ErrorNoData,
        [EnumMember(Value = "error_enabling")]
        ErrorEnabling,
        [EnumMember(Value = "error_dotnet")]
        ErrorDotNet,
        [EnumMember(Value = "error_exit_code")]
        ErrorExitCode,
        [EnumMember(Value = "subscription_expired")]
        SubscriptionExpired,
        [EnumMember(Value = "disabled")]
        Disabled
    }
}

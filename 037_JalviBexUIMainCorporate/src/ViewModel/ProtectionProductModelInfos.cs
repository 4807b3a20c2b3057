/*
 * Enums for an RDR product status, a protection product status and a status severity. The first
 * two are converted to JSON as their EnumMember strings; StatusSeverity has no converter.
 */
using JalviBex.Api;
using JalviBex.UI.Main.Corporate.ViewModel.Status;
using NLog;
using Newtonsoft.Json;
using System.Runtime.Serialization;

namespace JalviBex.UI.Main.Corporate.ViewModel
{
    [JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))]
    public enum RdrProductStatus
    {
        [EnumMember(Value = "ok")]
        OK,
        /// <summary>
        /// Wire strings differ from member names here, e.g. "isolated_from_network" maps to
        /// NetworkIsolation.
        /// </summary>
        [EnumMember(Value = "isolated_from_network")]
        NetworkIsolation,
        [EnumMember(Value = "sensor_disconnected")]
        SensorsDisconnected,
        [EnumMember(Value = "expired")]
        LicenseExpired,
        [EnumMember(Value = "unknown")]
        Unknown,
    }

    [JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))]
    public enum ProductStatus
    {
        [EnumMember(Value = "OK")]
        OK,
        [EnumMember(Value = "Expired")]
        Expired,
        [EnumMember(Value = "ExpiredAndDisabled")]
        ExpiredAndDisabled,
        /// <summary>
        /// JSON uses "DisabledOAS" while code uses RealTimeScanningDisabled; renaming the member
        /// does not change the wire value.
        /// </summary>
        [EnumMember(Value = "DisabledOAS")]
        RealTimeScanningDisabled,
        [EnumMember(Value = "DisabledFW")]
        FirewallDisabled,
        [EnumMember(Value = "Updating")]
        Updating,
        [EnumMember(Value = "UpdatesOld")]
        UpdatesOld,
        [EnumMember(Value = "UpdatesVeryOld")]
        UpdatesVeryOld,
        [EnumMember(Value = "Malfunction")]
        ProductMalfunction,
        [EnumMember(Value = "MalfunctionOSA")]
        OsaMalfuction,
        [EnumMember(Value = "AllSecurityDisabled")]
        ProtectionDisabled,
        [EnumMember(Value = "DisabledBRP")]
        BrowsingProtectionDisabled,
        /// <summary>
        /// Without EnumMember attributes these two are written under their plain member names by
        /// StringEnumConverter.
        /// </summary>
        ProtectionTurningOn,
        ProtectionTurningOff
    }

    /// <summary>
    /// Unknown is declared last, so its underlying value is 5, after Danger.
    /// </summary>
    public enum StatusSeverity
    {
        Success,
        Information,
        Attention,
        Warning,
        Danger,
        Unknown
    }
}

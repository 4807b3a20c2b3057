/*
 * Describes one blocked application entry; only path, time and details take part in JSON
 * serialization. Setting Details parses its embedded JSON and derives Reason and Exploit from it.
 * FullPath and FileName then pick either the exploit target or the plain path, depending on
 * Reason. Equality uses Time and Path.
 */
using System;
using System.IO;
using Newtonsoft.Json;

namespace JalviBex.UI.AppFileControl.Model
{
    [JsonObject(MemberSerialization.OptIn)]
    internal class BlockedAppDescription : IEquatable<BlockedAppDescription>
    { 
        private string _detailsSerialized;

        public AppBlockReason Reason { get; set; } = AppBlockReason.Unknown;
        
        public string Exploit { get; set; } = string.Empty;

        [JsonProperty("path")]
        public string Path { get; set; } = string.Empty;

        public BlockedAppDescription(string path)
        {
            Path = path;
        }

        [JsonProperty("time")]
        public string Time { get; set; }

        /// <summary>
        /// For an Exploit block the Exploit string stands for the entry; every other reason uses
        /// Path.
        /// </summary>
        public string FullPath => Reason == AppBlockReason.Exploit ? Exploit : Path;

        public string FileName => !string.IsNullOrEmpty(FullPath) ? System.IO.Path.GetFileName(FullPath): string.Empty;
        /// <summary>
        /// The only entry that is not viewable is an Exploit block whose Exploit string is empty.
        /// </summary>
        public bool IsViewable => Reason != AppBlockReason.Exploit || Exploit.Length > 0;

        [JsonProperty("details")]
        public string Details
        {
            get => _detailsSerialized;
            set
            {
                _detailsSerialized = value;
                // Null or whitespace details are stored, but Reason and Exploit keep their current
                // values.
                if (!string.IsNullOrWhiteSpace(value))
                {
                    var details = JsonConvert.DeserializeObject<BlockedAppDescriptionDetails>(value);

                    Reason = ToAppBlockReasonEnum(details.Reason);
                    Exploit = details.Exploit;
                }
            }
        }

        public bool Equals(BlockedAppDescription other) => Time == other.Time && Path == other.Path;

        public override bool Equals(object other)
        {
            if (other is null)
            {
                return false;
            }
            if (ReferenceEquals(this, other))
            {
                return true;
            }
            if (GetType() != other.GetType())
            {
                return false;
            }
            return Equals((BlockedAppDescription)other);
        }

        public override int GetHashCode() => (Time + FullPath).GetHashCode();

        /// <summary>
        /// Integers outside the enum's defined values map to Unknown, so no undefined enum value is
        /// produced.
        /// </summary>
        private static AppBlockReason ToAppBlockReasonEnum(int value)
        {
            if (Enum.IsDefined(typeof(AppBlockReason), value))
            {
                return (AppBlockReason)value;
            }
            return AppBlockReason.Unknown;
        }
    }

    internal class BlockedAppDescriptionDetails
    {
        [JsonProperty("Reason")]
        public int Reason { get; set; }

        [JsonProperty("Exploit")]
        public string Exploit { get; set; } = string.Empty;
    }
}

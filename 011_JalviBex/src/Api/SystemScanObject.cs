using System.Runtime.Serialization;

namespace JalviBex.Api
{
    /// <summary>
    /// Only members marked DataMember are serialized; others are ignored.
    /// </summary>
    [DataContract]
    public class SystemScanObject
    {
        /// <summary>
        /// Serialized names differ from property names; keep both sides matching.
        /// </summary>
        [DataMember(Name = "ref")]
        public string Reference { get; set; }

        [DataMember(Name = "tp")]
        public string TiiPii { get; set; }
    }
}

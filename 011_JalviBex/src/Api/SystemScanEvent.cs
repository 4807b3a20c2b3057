/*
 * Data contract for system scan event JSON. The short keys obj, sess, stats and tskid map to
 * object, session, statistics and task id.
 */
using System.Runtime.Serialization;

namespace JalviBex.Api
{
    [DataContract]
    internal class SystemScanEvent
    {
        [DataMember(Name = "obj")]
        public ScanObjectProperties ObjectProperties { get; set; }

        [DataMember(Name = "sess")]
        public string SessionId { get; set; }

        [DataMember(Name = "stats")]
        public SystemScanStatistics Statistics { get; set; }

        [DataMember(Name = "tskid")]
        public uint TaskId { get; set; }
    }
}

/*
 * Data contract for scan statistics in event JSON: infection count, percentage done and total file
 * count, each under a short key.
 */
using System.Runtime.Serialization;

namespace JalviBex.Api
{
    [DataContract]
    internal class SystemScanStatistics
    {
        [DataMember(Name = "inf_c")]
        public uint InfectionCount { get; set; }

        [DataMember(Name = "perc")]
        public uint ScannedPercentage { get; set; }

        [DataMember(Name = "tot_c")]
        public uint TotalFileCount { get; set; }
    }
}

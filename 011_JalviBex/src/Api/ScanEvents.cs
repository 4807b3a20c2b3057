using System.Runtime.Serialization;

namespace JalviBex.Api
{
    /// <summary>
    /// The scanned object of a task event. Absent members stay null or zero.
    /// </summary>
    [DataContract]
    internal class ScanObjectProperties
    {
        [DataMember(Name = "type")]
        public int ObjType { get; set; }

        [DataMember(Name = "ref")]
        public string ObjRef { get; set; }

        [DataMember(Name = "sha1")]
        public string SHA1 { get; set; }
    }

    /// <summary>
    /// Completion payload of a task. Statistics is absent for some tasks, which then report only
    /// Infected and ArchiveNestedDepth.
    /// </summary>
    [DataContract]
    internal class ScanCompletedEvent
    {
        [DataMember(Name = "Status")]
        public int Status { get; set; }

        [DataMember(Name = "stats")]
        public ScanCompletedStatistics Statistics { get; set; }

        [DataMember(Name = "Infected")]
        public uint Infected { get; set; }

        [DataMember(Name = "ArchiveNestedDepth")]
        public uint ArchiveNestedDepth { get; set; }
    }

    [DataContract]
    internal class ScanCompletedStatistics
    {
        [DataMember(Name = "CompleteStatus")]
        public uint CompleteStatus { get; set; }

        [DataMember(Name = "inf_c")]
        public uint InfectionCount { get; set; }

        [DataMember(Name = "tot_c")]
        public uint TotalFileCount { get; set; }
    }

    /// <summary>
    /// Infection notification of a task. Systemwide is 1 for true.
    /// </summary>
    [DataContract]
    internal class InfectionEvent
    {
        [DataMember(Name = "InfectionName")]
        public string InfectionName { get; set; }

        [DataMember(Name = "InfectionFamily")]
        public InfectionFamilyType InfectionFamily { get; set; }

        [DataMember(Name = "InfectionType")]
        public InfectionType InfectionType { get; set; }

        [DataMember(Name = "AppliedAction")]
        public Action AppliedAction { get; set; }

        [DataMember(Name = "RecommendedAction")]
        public Action RecommendedAction { get; set; }

        [DataMember(Name = "Systemwide")]
        public int Systemwide { get; set; }

        [DataMember(Name = "QuarantineId")]
        public string QuarantineId { get; set; }

        [DataMember(Name = "ProcessId")]
        public uint ProcessId { get; set; }

        [DataMember(Name = "UserSessionId")]
        public uint UserSessionId { get; set; }

        [DataMember(Name = "obj")]
        public ScanObjectProperties ObjectProperties { get; set; }
    }

    /// <summary>
    /// Failure notification of a task: the error codes and the engine that failed.
    /// </summary>
    [DataContract]
    internal class ScanFailedEvent
    {
        [DataMember(Name = "Error")]
        public int Error { get; set; }

        [DataMember(Name = "FmError")]
        public int FmError { get; set; }

        [DataMember(Name = "EngineId")]
        public int EngineId { get; set; }

        [DataMember(Name = "Engine")]
        public string Engine { get; set; }

        [DataMember(Name = "obj")]
        public ScanObjectProperties ObjectProperties { get; set; }
    }

    /// <summary>
    /// Progress notification of a file or memory-mapped file scan.
    /// </summary>
    [DataContract]
    internal class FileScanEvent
    {
        [DataMember(Name = "stats")]
        public FileScanStatistics Statistics { get; set; }
    }

    [DataContract]
    internal class FileScanStatistics
    {
        [DataMember(Name = "SpywareCount")]
        public uint SpywareCount { get; set; }

        [DataMember(Name = "tot_c")]
        public uint TotalFileCount { get; set; }

        [DataMember(Name = "inf_c")]
        public uint InfectionCount { get; set; }

        [DataMember(Name = "perc")]
        public uint ScannedPercentage { get; set; }

        [DataMember(Name = "FullFilename")]
        public string FullFilename { get; set; }
    }
}

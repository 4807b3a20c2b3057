using System;
using JalviBex.Api;
using Action = JalviBex.Api.Action;

namespace JalviBex.Base
{
    /// <summary>
    /// A scan task was accepted by the platform.
    /// </summary>
    public class StartEventArgs : EventArgs
    {
        public uint TaskId { get; set; }
    }

    /// <summary>
    /// A scan task completed; Status is the completion status the platform reported.
    /// </summary>
    public class CompleteEventArgs : EventArgs
    {
        public uint TaskId { get; set; }
        public int Status { get; set; }
        public uint CompleteStatus { get; set; }
        public uint InfectionCount { get; set; }
        public uint TotalFileCount { get; set; }
        public uint ArchiveNestedDepth { get; set; }
    }

    /// <summary>
    /// An infection found by a scan task, with the action applied and the one recommended.
    /// </summary>
    public class InfectionEventArgs : EventArgs
    {
        public uint TaskId { get; set; }
        public string InfectionName { get; set; }
        public InfectionType InfectionType { get; set; }
        public Action AppliedAction { get; set; }
        public Action RecommendedAction { get; set; }
        public bool Systemwide { get; set; }
        public string QuarantineId { get; set; }
        public uint ProcessId { get; set; }
        public uint UserSessionId { get; set; }
        public ScanObjectType ObjType { get; set; }
        public string ObjRef { get; set; }
        public string SHA1 { get; set; }
    }

    /// <summary>
    /// An object a scan task failed to scan, with the engine that failed.
    /// </summary>
    public class ScanFailedEventArgs : EventArgs
    {
        public uint TaskId { get; set; }
        public int Error { get; set; }
        public int FmError { get; set; }
        public int EngineId { get; set; }
        public string Engine { get; set; }
        public ScanObjectType ObjType { get; set; }
        public string ObjRef { get; set; }
        public string SHA1 { get; set; }
    }
}

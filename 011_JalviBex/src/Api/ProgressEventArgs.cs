using System;

namespace JalviBex.Api
{
    /// <summary>
    /// Progress of a scan task. Declared here under the name ScanningSession uses; it takes
    /// precedence in this assembly over JalviBex.Api's update progress arguments.
    /// </summary>
    public class ProgressEventArgs : EventArgs
    {
        public uint TaskId { get; set; }
        public uint TotalFileCount { get; set; }
        public uint InfectionCount { get; set; }
        public uint SpywareCount { get; set; }
        public uint ScannedPercentage { get; set; }
        public string CurrentFilename { get; set; }
    }
}

/*
 * Plain settings object whose defaults favour broad scanning; a caller creates one and overrides
 * only the properties it needs.
 */
using System.Collections.Generic;

namespace JalviBex.Api
{
    public class ScanApiConfig
    {
        /// <summary>
        /// Both enum properties have no initializer, so each starts at its enum's zero value.
        /// </summary>
        public ScanApiCleaningAction AutomaticCleaningAction { get; set; }
        public ScanApiScanType ScanType { get; set; }
        public bool ScanOnlyKnownFileTypes { get; set; } = true;
        public bool ScanInsideCompressedFiles { get; set; } = true;
        public bool HighPriorityScanning { get; set; } = true;
        /// <summary>
        /// Extension filters are single strings that default to empty rather than null.
        /// </summary>
        public string IncludedExtensions { get; set; } = string.Empty;
        public string ExcludedExtensions { get; set; } = string.Empty;
        /// <summary>
        /// Defaults to an empty list; the read-only type means callers replace the whole list
        /// rather than add to it.
        /// </summary>
        public IReadOnlyList<string> PathsToScan { get; set; } = new List<string>();

        public string ApplicationName { get; set; } = string.Empty;
        public string SourceName { get; set; } = string.Empty;
        public string ObjectName { get; set; } = string.Empty;
        public ulong ObjectHandle { get; set; }
        public ulong ObjectSize { get; set; }

        public uint ArchiveMaxNestedDepth { get; set; } = 3;
        public bool ScanViruses { get; set; } = true;
        public bool ScanSpyware { get; set; } = true;
        public bool ScanRiskware { get; set; } = true;
        public uint InfectionCallbackLimit { get; set; } = 5000;
        public uint UnscannedFilesInReportLimit { get; set; } = 100;
        /// <summary>
        /// Unlike the other limits here, it has no initializer and starts at zero.
        /// </summary>
        public uint ProgressInterval { get; set; }
    }
}

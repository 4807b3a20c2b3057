// Stand-in for the outside Radar.SystemCollector library (not part of the product): the members RadarTools calls.
using System.Collections.Generic;
using Radar.SystemCollector.Entities;

namespace Radar.SystemCollector.Windows.Rea.Implementation
{
    /// <summary>
    /// The data of one collection run; serialized as the telemetry payload and the cache.
    /// </summary>
    public class WindowsReaDataCollector
    {
        public CollectionInfo CollectionInfoData { get; set; }

        public List<InstalledSoftwareInfo> WindowsInstalledSoftwareInfoData { get; set; } = new List<InstalledSoftwareInfo>();

        public List<MissingUpdateInfo> WindowsMissingUpdatesInfoData { get; set; } = new List<MissingUpdateInfo>();

        public List<PortsInfo> PortsInfoData { get; set; } = new List<PortsInfo>();
    }
}

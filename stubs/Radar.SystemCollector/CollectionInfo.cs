// Stand-in for the outside Radar.SystemCollector library (not part of the product): the members RadarTools calls.
using System;

namespace Radar.SystemCollector
{
    /// <summary>
    /// When a collection run ended, in UTC.
    /// </summary>
    public class CollectionInfo
    {
        public DateTime EndDateTime { get; set; }
    }
}

// Stand-in for the outside Radar.SystemCollector library (not part of the product): the members RadarTools calls.
using System.Collections.Generic;
using Radar.SystemCollector.SSNG.Entities;

namespace Radar.SystemCollector.Entities
{
    /// <summary>
    /// The ports listening on one local address; IpAddress is IPAddress.ToString().
    /// </summary>
    public class PortsInfo
    {
        public string IpAddress { get; set; }

        public List<LimitedPortInfo> PortsBound { get; set; } = new List<LimitedPortInfo>();
    }
}

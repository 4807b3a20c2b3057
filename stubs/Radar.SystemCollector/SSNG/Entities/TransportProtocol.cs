// Stand-in for the outside Radar.SystemCollector library (not part of the product): the members RadarTools calls.
namespace Radar.SystemCollector.SSNG.Entities
{
    public enum TransportProtocol
    {
        Tcp = 0,
        Udp = 1
    }
}

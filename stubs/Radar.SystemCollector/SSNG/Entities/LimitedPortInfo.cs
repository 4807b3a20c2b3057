// Stand-in for the outside Radar.SystemCollector library (not part of the product): the members RadarTools calls.
namespace Radar.SystemCollector.SSNG.Entities
{
    /// <summary>
    /// A listening port; equal by number and protocol. JSON readers build it through the constructor.
    /// </summary>
    public class LimitedPortInfo
    {
        public LimitedPortInfo(int number, TransportProtocol transportProtocol = TransportProtocol.Tcp)
        {
            Number = number;
            TransportProtocol = transportProtocol;
        }

        public int Number { get; }

        public TransportProtocol TransportProtocol { get; }

        public override bool Equals(object obj)
        {
            return obj is LimitedPortInfo other && other.Number == Number && other.TransportProtocol == TransportProtocol;
        }

        public override int GetHashCode()
        {
            return (Number * 397) ^ (int) TransportProtocol;
        }
    }
}

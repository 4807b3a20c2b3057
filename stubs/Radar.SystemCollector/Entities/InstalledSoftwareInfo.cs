// Stand-in for the outside Radar.SystemCollector library (not part of the product): the members RadarTools calls.
namespace Radar.SystemCollector.Entities
{
    /// <summary>
    /// One installed package, "&lt;name&gt; &lt;version&gt;"; equal by Entry.
    /// </summary>
    public class InstalledSoftwareInfo
    {
        public string Entry { get; set; }

        public override bool Equals(object obj)
        {
            return obj is InstalledSoftwareInfo other && other.Entry == Entry;
        }

        public override int GetHashCode()
        {
            return Entry?.GetHashCode() ?? 0;
        }
    }
}

// Stand-in for the outside Radar.SystemCollector library (not part of the product): the members RadarTools calls.
namespace Radar.SystemCollector.Entities
{
    /// <summary>
    /// An update that is applicable but not installed; equal by its update.
    /// </summary>
    public class MissingUpdateInfo
    {
        public WindowsUpdateInfo WindowsUpdateInfo { get; set; }

        public override bool Equals(object obj)
        {
            return obj is MissingUpdateInfo other && Equals(other.WindowsUpdateInfo, WindowsUpdateInfo);
        }

        public override int GetHashCode()
        {
            return WindowsUpdateInfo?.GetHashCode() ?? 0;
        }
    }
}

// Stand-in for the outside Radar.SystemCollector library (not part of the product): the members RadarTools calls.
namespace Radar.SystemCollector.Entities
{
    /// <summary>
    /// One update as the update agent names it; equal by UpdateId.
    /// </summary>
    public class WindowsUpdateInfo
    {
        public string UpdateId { get; set; }

        public override bool Equals(object obj)
        {
            return obj is WindowsUpdateInfo other && other.UpdateId == UpdateId;
        }

        public override int GetHashCode()
        {
            return UpdateId?.GetHashCode() ?? 0;
        }
    }
}

/*
 * Setting names for RADAR: the settings root with its activated and enabled flags, the status
 * entries, and a local-tasks setting with a task value.
 */
namespace JalviBex.UI.Main.Corporate.ViewModel
{
    // Ignore Spelling: Cosmos

    internal static class RadarCosmosNames
    {
        public const string Settings = "common.radar";

        public const string LocalTasks = "windows.advanced_scheduler.local_tasks";
        public const string RadarTaskValue = "vulnerability_scan";

        /// <summary>
        /// This evaluates to "status.common.radar", so MainStatus becomes
        /// "status.common.radar.main_status".
        /// </summary>
        public static readonly string Statuses = "status." + Settings;
        public static readonly string MainStatus = $"{Statuses}.main_status";
        public static readonly string DetailedStatus = $"{Statuses}.detailed_status";

        public static readonly string ActivatedSetting = Settings + ".activated";
        public static readonly string EnabledSetting = Settings + ".enabled";
    }
}

/*
 * Gathers every setting the exclusion views need into one object, each bound to its key in the
 * given ISettings store at construction. The admin path lists, their enable switches, the spyware
 * and riskware names, the hide switch and the user path and app lists are exposed as get-only
 * properties. ExcludedItemManager reads all of them and edits only the two user lists. All twelve
 * providers are registered through SetRefreshables, and ExcludedItemManager listens to this
 * object's Refreshed event.
 */
using JalviBex.UI.AppFileControl.Model;
using JalviBex.Api;

namespace JalviBex.UI.AppFileControl
{
    /// <summary>
    /// Exclusion settings.
    /// </summary>
    internal class ExclusionsSettings : AggregatedRefreshable
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ExclusionsSettings"/> class.
        /// </summary>
        /// <param name="cosmosSettings">Cosmos settings.</param>
        public ExclusionsSettings(ISettings cosmosSettings)
        {
            // Reads flags from the same key as AdminExcludedPaths below; ExcludedItemManager
            // treats these flags as the read-only switch for exclusions.
            AdminExcludedPathsFlags = new SettingFlagsProvider(cosmosSettings,
            "windows.scanning_exclusions.excluded_paths_by_admin",
            SettingFlag.None);
            UserExcludedPaths = new SettingListManager<ExcludedPath>(cosmosSettings,
                "windows.computer_security.internal.excluded_paths");
            UserExcludedApps = new SettingListManager<ExcludedApp>(cosmosSettings,
                "windows.computer_security.internal.excluded_apps");

            // DeepGuard application hashes; LoadPathsExcludedByAdmin drops any admin path string
            // equal to one of them.
            AdminExcludedAppsForDeepGuard = new SettingListManager<ExcludedAppByHash>(
                cosmosSettings, "windows.realtime_scanning.deepguard.applications");
            AdminExcludedPaths = new SettingListManager<string>(
                cosmosSettings, "windows.scanning_exclusions.excluded_paths_by_admin");
            // Each enable switch defaults to false, so the matching manual, realtime or spyware
            // list stays out of the admin items until the switch is set.
            AdminExcludedPathsManualEnabled = new SettingValueProvider<bool>(
                cosmosSettings, "windows.scanning_exclusions.exclude_objects_from_manual_scanning.excluded_objects_enabled", false);
            AdminExcludedPathsManual = new SettingListManager<ExcludedObject>(
                cosmosSettings, "windows.scanning_exclusions.exclude_objects_from_manual_scanning.excluded_objects");
            AdminExcludedPathsRealtimeEnabled = new SettingValueProvider<bool>(
                cosmosSettings, "windows.scanning_exclusions.exclude_objects_from_realtime_scanning.excluded_objects_enabled", false);
            AdminExcludedPathsRealtime = new SettingListManager<ExcludedObject>(
                cosmosSettings, "windows.scanning_exclusions.exclude_objects_from_realtime_scanning.excluded_objects");


            AdminExcludedSpywareRiskware = new SettingListManager<string>(
                cosmosSettings, "windows.scanning_exclusions.exclude_riskware_spyware_from_scanning.excluded_infections_by_name");
            AdminExcludedSpywareRiskwareEnabled = new SettingValueProvider<bool>(
                cosmosSettings, "windows.scanning_exclusions.exclude_riskware_spyware_from_scanning.exclude_by_name_enabled", false);

            // Defaults to false, so admin items are shown unless this is turned on.
            HideExclusions = new SettingValueProvider<bool>(
                cosmosSettings, "windows.scanning_exclusions.hide_exclusions", false);

            // Every provider created above is listed here, and a setting added to this class needs
            // adding here as well to be part of the aggregate.
            SetRefreshables(
                AdminExcludedPathsFlags,
                UserExcludedPaths,
                UserExcludedApps,
                AdminExcludedAppsForDeepGuard,
                AdminExcludedPaths,
                AdminExcludedPathsManualEnabled,
                AdminExcludedPathsManual,
                AdminExcludedPathsRealtimeEnabled,
                AdminExcludedPathsRealtime,
                AdminExcludedSpywareRiskware,
                AdminExcludedSpywareRiskwareEnabled,
                HideExclusions);
        }

        public SettingFlagsProvider AdminExcludedPathsFlags { get; }
        public SettingListManager<ExcludedPath> UserExcludedPaths { get; }
        public SettingListManager<ExcludedApp> UserExcludedApps { get; }
        public SettingListManager<ExcludedAppByHash> AdminExcludedAppsForDeepGuard { get; }
        public SettingListManager<string> AdminExcludedPaths { get; }
        public SettingValueProvider<bool> AdminExcludedPathsManualEnabled { get; }
        public SettingListManager<ExcludedObject> AdminExcludedPathsManual { get; }
        public SettingValueProvider<bool> AdminExcludedPathsRealtimeEnabled { get; }
        public SettingListManager<ExcludedObject> AdminExcludedPathsRealtime { get; }
        public SettingListManager<string> AdminExcludedSpywareRiskware{ get; }
        public SettingValueProvider<bool> AdminExcludedSpywareRiskwareEnabled { get; }
        public SettingValueProvider<bool> HideExclusions { get; }
    }
}

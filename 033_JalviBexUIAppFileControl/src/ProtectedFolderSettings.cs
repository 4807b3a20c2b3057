/*
 * Groups the protected-path setting lists and the two read-only flags that decide whether default
 * and admin-added paths may be changed. Five SettingListManager instances wrap separate setting
 * keys, and only the effective list is registered for aggregated refresh. The read-only flags are
 * read from the setting flags at construction. They are read again whenever either watched setting
 * changes. Each such update forces a refresh event on the effective list so listeners rebuild
 * their items.
 */
using JalviBex.Api;

namespace JalviBex.UI.AppFileControl
{
    internal class ProtectedFolderSettings : AggregatedRefreshable
    {
        public ProtectedFolderSettings(ISettings cosmosSettings, ISettingsRestorer settingsRestorer)
        {
            _cosmosSettings = cosmosSettings;
            _settingsRestorer = settingsRestorer;

            EffectiveProtectedPaths = new SettingListManager<string>(cosmosSettings, _settingsRestorer, "windows.access_control.internal.protected_paths");
            UserAddedProtectedPaths = new SettingListManager<string>(cosmosSettings, _settingsRestorer, "windows.access_control.protected_paths.add_paths");
            AdminAddedProtectedPaths = new SettingListManager<string>(cosmosSettings, _settingsRestorer, "windows.access_control.protected_paths.add_paths_by_admin");
            ExcludedProtectedPaths = new SettingListManager<string>(cosmosSettings, _settingsRestorer, "windows.access_control.protected_paths.exclude_paths");
            DefaultProtectedPaths = new SettingListManager<string>(cosmosSettings, _settingsRestorer, "windows.access_control.internal.protected_path_defaults");

            // This call must come after all list managers exist, because the handler calls
            // RefreshWithForcedEvent on EffectiveProtectedPaths; a null name updates both flags.
            OnUpdateReadOnlyFlags(null);
            cosmosSettings.Subscribe("windows.access_control.protected_paths.auto_discovery_enabled", OnUpdateReadOnlyFlags);
            cosmosSettings.Subscribe("windows.access_control.protected_paths.add_paths_by_admin", OnUpdateReadOnlyFlags);

            SetRefreshables(EffectiveProtectedPaths);
        }

        public SettingListManager<string> EffectiveProtectedPaths { get; }
        public SettingListManager<string> UserAddedProtectedPaths { get; }
        public SettingListManager<string> AdminAddedProtectedPaths { get; } 
        public SettingListManager<string> ExcludedProtectedPaths { get; }
        public SettingListManager<string> DefaultProtectedPaths { get; }

        /// <summary>
        /// True when the auto-discovery setting carries SettingFlag.ReadOnly;
        /// ProtectedFolderManager applies it to default paths.
        /// </summary>
        public bool IsAutoDiscoveryEnabledReadOnly { get; private set; }
        public bool IsProtectedPathsByAdminReadOnly { get; private set; }
        
        private void OnUpdateReadOnlyFlags(string settingName)
        {
            // A null or empty name updates both flags, and a known name updates only its own flag.
            // The forced refresh below runs on every call, even for a name matching neither
            // branch.
            if (string.IsNullOrEmpty(settingName) ||
                settingName == "windows.access_control.protected_paths.auto_discovery_enabled")
            {
                var autoDiscoveryFlags = _cosmosSettings.GetFlags("windows.access_control.protected_paths.auto_discovery_enabled");
                IsAutoDiscoveryEnabledReadOnly = (autoDiscoveryFlags & SettingFlag.ReadOnly) != 0;
            }

            if (string.IsNullOrEmpty(settingName) ||
                settingName == "windows.access_control.protected_paths.add_paths_by_admin")
            {
                var adminPathsFlags = _cosmosSettings.GetFlags("windows.access_control.protected_paths.add_paths_by_admin");
                IsProtectedPathsByAdminReadOnly = (adminPathsFlags & SettingFlag.ReadOnly) != 0;
            }

            EffectiveProtectedPaths.RefreshWithForcedEvent(); // For updating readonly flag attached to ProtectedFolder objects
        }

        private ISettings _cosmosSettings;
        private ISettingsRestorer _settingsRestorer;
    }
}

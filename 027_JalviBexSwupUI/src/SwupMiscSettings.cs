/*
 * Typed view over update-agent status and configuration settings, where each property is bound by
 * its SettingName attribute to one settings key and read or written through the SettingsModel
 * base. The timestamps are stored as long values. The reboot and current-operation properties feed
 * the SwupMiscSettingsExtensions helpers, which the UI uses to decide whether a reboot is required
 * and whether the agent is busy.
 */
using JalviBex.Api;
using JalviBex.Settings.Model;

namespace JalviBex.SwupUI
{
    class SwupMiscSettings : SettingsModel, ISwupMiscSettings
    {
        public SwupMiscSettings(ISettings settings) : base(settings) { }

        /// <summary>
        /// Unix seconds; LastScanningTimeProvider converts this value, and UpdateListLoader
        /// compares installation times against it.
        /// </summary>
        [SettingName("status.windows.software_updater.scanning.last_scanning.timestamp", Listen = true)]
        public long LastScanningTime
        {
            get => GetPropertySettingValue<long>();
            set => SetPropertySettingValue(value);
        }

        [SettingName("status.windows.software_updater.installation.last_installation.timestamp", Listen = true)]
        public long LastInstallationTime
        {
            get => GetPropertySettingValue<long>();
            set => SetPropertySettingValue(value);
        }

        /// <summary>
        /// On its own this does not block work: IsRebootRequired also checks WorkIfRebootRequested.
        /// </summary>
        [SettingName("status.windows.software_updater.installation.last_installation.restart_computer_needed", Listen = true)]
        public bool IsRebootPending
        {
            get => GetPropertySettingValue<bool>();
            set => SetPropertySettingValue(value);
        }

        /// <summary>
        /// When true, a pending reboot is not treated as required.
        /// </summary>
        [SettingName("windows.software_updater.installation.reboot.allow_to_work_when_reboot_requested", Listen = true)]
        public bool WorkIfRebootRequested
        {
            get => GetPropertySettingValue<bool>();
            set => SetPropertySettingValue(value);
        }

        /// <summary>
        /// "no_operation" means idle, and any other value, null included, counts as busy.
        /// </summary>
        [SettingName("windows.software_updater.current_status.current_operation", Listen = true)]
        public string CurrentOperation
        {
            get => GetPropertySettingValue<string>();
            set => SetPropertySettingValue(value);
        }
    }
}

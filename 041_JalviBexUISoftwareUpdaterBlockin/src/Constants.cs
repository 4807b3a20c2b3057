/*
 * Holds the fixed names the UI relies on: the two IPC channel names for the agent, the setting
 * keys read or watched in the settings store, and the countdown text and default delay.
 */
namespace JalviBex.UI.SoftwareUpdater.BlockingProcesses
{
    class Constants
    {
        public class Ipc
        {
            public const string UserSoftwareUpdaterIpcName = "swupAgentApi\\IPC\\451580B0-BA29-4278-8B23-67E55FAF3F67";
            public const string PendingUpdates = "swupAgentApi\\IPC\\6F20437A-47B5-48DD-A44E-EC7E3E1A866D";
        }

        internal class Cosmos
        {
            public const string UpdatesBlockedByRunningProcesses = "windows.software_updater.installation.updates_blocked_by_running_processes";
            public const string MissingUpdates = "status.windows.software_updater.scanning.last_scanning.missing_updates";
            public const string NotificationsSecurityPolicy = "windows.notifications.security.notify";
            public const string DelayBeforeAutoInstall = "windows.software_updater.installation.blocking_processes_delay_before_installation";
        }

        public static string DelayMessage = "Installation will continue automatically in {0} minutes.";
        /// <summary>
        /// Measured in seconds: MainViewModel adds it with AddSeconds when the delay setting is
        /// absent.
        /// </summary>
        public static int DefaultDelayBeforeAutoInstallation = 300; // 5 minutes.
    }
}

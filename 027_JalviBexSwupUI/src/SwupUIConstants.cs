/*
 * Fixed names shared with the agent side: setting-store keys for update history, current
 * operations, missing updates, the deployment queue and proxy options, plus the agent's IPC
 * channel name, the reboot command and named numeric result codes.
 */
namespace JalviBex.SwupUI
{
    internal static class CosmosConstants
    {
        public const string UpdateHistory = "status.windows.software_updater.installation.log.records";
        public const string CurrentOperations = "windows.software_updater.current_status.patches_to_install";
        public const string MissingUpdates = "status.windows.software_updater.scanning.last_scanning.missing_updates";
        public const string DeploymentQueue = "windows.software_updater.installation.deployment_queue";
        public const string UsePmProxy = "windows.software_updater.communication.use_pm_proxy";
        public const string PmProxyUrl = "windows.software_updater.communication.pm_proxy_url";
    }

    internal static class SystemConstants
    {
        public const string SwupAgentApiIpcChannelName = @"swupAgentApi\IPC\B3A47EB6-1AA0-4095-A893-DCA6BAF8B834";

        public const string RebootCommand = "shutdown.exe";

        /// <summary>
        /// Tells shutdown.exe to restart (/r), force running applications to close (/f) and wait
        /// zero seconds (/t 0).
        /// </summary>
        public const string RebootCommandArguments = "/r /f /t 0";

        public const int ErrorServiceDisabled = 0x422;

        public const int ErrorCannotConnect = 0x00002EFD;

        public const int ErrorAlreadyInstalled = 0x00240006;

        public const int ErrorDiskFull = 0x70;

        public const int SuccessRebootRequired = 0xBC2;
    }
}

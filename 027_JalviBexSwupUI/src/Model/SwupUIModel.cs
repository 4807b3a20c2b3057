/*
 * Shared model constants and enums, and the interfaces through which the UI loads update lists,
 * refreshes the displayed list, drives the update agent, reads agent and proxy settings, queries
 * the operating system and reports errors.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using JalviBex.SwupUI.Model;

namespace JalviBex.SwupUI.Model
{
    internal static class DownloadMethods
    {
        /// <summary>
        /// Wire values for an update's download method; GetByDownloadMethod uses them to decide
        /// whether installation is offered.
        /// </summary>
        public const string Unavailable = "unavailable";
        public const string Automatic = "automatic";
        public const string AcceptEula = "accept_eula";
        public const string AcquireFromVendor = "acquire_from_vendor";
        public const string EnterCaptcha = "enter_captcha";
        public const string WsusInstallation = "wsus_installation";
    }

    internal enum UpdateCategory
    {
        /// <summary>
        /// Values match the raw ints in UpdateItem.Category: ServicePack 0, SecurityPatch 1 and
        /// SoftwareDistributionAlias 2 follow implicitly, while the later members are set
        /// explicitly to 4, 8 and 32, so the numbering has gaps.
        /// </summary>
        ServicePack = 0,
        SecurityPatch,
        SoftwareDistributionAlias,
        SecurityTool = 0x00000004,
        NonSecurityPatch = 0x00000008,
        CustomAction = 0x000000020,
    }

    internal enum UpdateSeverity
    {
        /// <summary>
        /// SeveritySortIndex turns None into int.MaxValue, so updates without a severity sort after
        /// Low.
        /// </summary>
        None = 0,
        Critical,
        Important,
        Moderate,
        Low
    }

    internal enum UpdateStage
    {
        /// <summary>
        /// ToUpdateStage assigns None to Unknown, InstallationExcluded and any unlisted status
        /// value.
        /// </summary>
        None = 0,
        InProgress,
        InQueue,
        Error,
        Succeeded,
    }
}

namespace JalviBex.SwupUI
{
    internal interface IUpdateListLoader
    {
        IReadOnlyCollection<UpdateItem> LoadUpdateInstallations();
        IReadOnlyCollection<UpdateItem> LoadUpdatesToInstall();
    }

    internal interface IUpdateListRefresher
    {
        void Refresh(ObservableCollection<UpdateItem> currentUpdateList, string filteringText);
    }

    internal interface ISwupAgentRunner
    {
        void RunScan();

        void AddToDeploymentQueue(IReadOnlyCollection<string> updatesToInstall);

        bool IsRunning();
    }

    public interface ISwupMiscSettings
    {
        long LastScanningTime { get; set; }
        long LastInstallationTime { get; set; }
        bool IsRebootPending { get; set; }
        bool WorkIfRebootRequested { get; set; }
        string CurrentOperation { get; set; }
    }

    public interface ISwupPmProxySettings
    {
        string UsePmProxy { get; set; }

        string PmProxyUrl { get; set; }
    }

    public interface IAgentApi
    {
        void Scan();
        void AddToDeploymentQueue(IReadOnlyCollection<string> updatesToInstall);
    }

    internal interface IOperatingSystemServices
    {
        void RequestReboot();
        bool IsAdministrator { get; }
    }

    internal interface ILastScanningTimeProvider
    {
        DateTimeOffset GetLastScanningTime();
    }

    public interface IErrorReporter
    {
        /// <summary>
        /// The exception is optional, so a bare message can be reported.
        /// </summary>
        void ReportError(string message, Exception exception = null);
    }
}

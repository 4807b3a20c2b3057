/*
 * Wraps a process-wide settings store behind a lazily created singleton: it reads and writes the
 * agent's enabled flag, main and detailed statuses, subscription validity and scheduler task data.
 * TryGetInstance builds the instance on demand, and only for an administrator. It retries the
 * CosmosApi connection once per second until a limit is reached, then layers a caching settings
 * API on top. All reads go through GetValue, which falls back to a default on error, and all
 * writes go through SetValue, which reports failure as false. SetMainStatus with cleanup disposes
 * the connection. The next TryGetInstance then builds a fresh instance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using JalviBex.Api;
using JalviBex.RadarTools.Entities;
using JalviBex.Tools;
using NLog;

namespace JalviBex.RadarTools.Utilities
{
    internal sealed class CosmosApiUtility
    {
        private const string ScheduledTasksActivatedSettingName = "windows.advanced_scheduler.activated";
        private const string ScheduledTaskEnabledSettingName = "windows.advanced_scheduler.enabled";
        private const string ScheduledTasksSettingName = "windows.advanced_scheduler.local_tasks";
        private const string TaskNextExecutionTime = "local.windows.advanced_scheduler.tasks.next_execution_time";
        private const string MainStatusSettingName = "status.common.radar.main_status";
        private const string DetailedStatusSettingName = "status.common.radar.detailed_status";
        private const string RadarEnabledSettingName = "common.radar.enabled";
        private const string SubscriptionValidSettingName = "status.windows.secl.subscription.valid";
        private const string VulnerabilityScanScheduledTaskId = "vulnerability_scan_scheduled";
        private const string VulnerabilityScanSoftwareChangeTaskId = "vulnerability_scan_on_software_changed";

        /// <summary>
        /// With a limit of 100, up to 101 connection attempts are made. Only the first 3 failures
        /// are logged at debug level.
        /// </summary>
        private const uint InitializerAttemptsLimit = 100;
        private const uint InitializerAttemptsLogLimit = 3;

        private static readonly Logger Log = LogManager.GetCurrentClassLogger();

        private static readonly CosmosScope DefaultScope = CosmosScope.System;
        private static readonly TimeSpan CosmosInitInterval = TimeSpan.FromSeconds(1);
        /// <summary>
        /// Null until an administrator run connects successfully; it is reset to null on any
        /// initialization failure.
        /// </summary>
        private static CosmosApiUtility _instance;
        /// <summary>
        /// Ensures the insufficient-privilege message is logged once per process, even though each
        /// TryGetInstance call retries initialization.
        /// </summary>
        private static bool _isAlreadyRun;
        private static readonly string[] VulnerabilityScheduledTaskIds = new[] {
            VulnerabilityScanScheduledTaskId,
            VulnerabilityScanSoftwareChangeTaskId
        };
        private volatile uint _initializeAttemptCounter;
        private CosmosApi _cosmos;
        private ISettings _settings;

        private CosmosApiUtility()
        {
        }

        /// <summary>
        /// Blocks the caller on the asynchronous initialization. Initialization is retried both
        /// when no instance exists and when an earlier CleanUp has cleared the settings, so an
        /// instance is never handed out with null settings.
        /// </summary>
        internal static bool TryGetInstance(out CosmosApiUtility cosmosApiUtility)
        {
            if (_instance?._settings == null)
            {
                InitializeSettingsApi().Wait();
            }
            return (cosmosApiUtility = _instance) != null;
        }

        /// <summary>
        /// The current value is read with a default that matches isRadarEnabled, and the write
        /// happens only when it differs. Cleanup runs whether or not a write happened.
        /// </summary>
        internal void SetMainStatus(RadarProductStatus status, bool cleanup = true, bool isRadarEnabled = true)
        {
            if (GetCurrentStatus(isRadarEnabled) != status)
            {
                SetValue(MainStatusSettingName, status);
            }
            if (cleanup)
            {
                CleanUp();
            }
        }

        internal void SetDetailedStatus(RadarProductDetailedStatus status)
        {
            SetValue(DetailedStatusSettingName, status);
        }

        /// <summary>
        /// A missing main-status setting reads as Ok here. The module therefore counts as enabled
        /// whenever the enabled flag is true and the status is not explicitly Disabled.
        /// </summary>
        internal bool IsModuleEnabled
        {
            get
            {
                var isRadarEnabled = GetValue(RadarEnabledSettingName, false);

                return isRadarEnabled && GetCurrentStatus() != RadarProductStatus.Disabled;
            }
        }

        /// <summary>
        /// Has a side effect: reading this property writes true to the enabled setting and reports
        /// whether the write succeeded.
        /// </summary>
        internal bool EnableModule => SetValue(RadarEnabledSettingName, true);

        /// <summary>
        /// Requires both scheduler flags and both vulnerability task IDs present and active. The
        /// next execution time for the scheduled task must also be now or later.
        /// </summary>
        internal bool IsSchedulerSetProperly()
        {
            if (!GetValue(ScheduledTaskEnabledSettingName, false) ||
                !GetValue(ScheduledTasksActivatedSettingName, false))
            {
                Log.Warn(
                    "Elements VM scheduled tasks are not enabled or activated, thus we cannot proceed any further. Please contact software vendor to verify it.");
                return false;
            }

            // A missing setting reads as an empty list, so the task lookup below fails the check.
            var tasksData = GetValue(ScheduledTasksSettingName,
                new List<ScheduledTaskEntity>());

            // A missing next-execution-time value defaults to 1 second after the Unix epoch. That
            // is in the past, so IsFutureDateTime returns false and the check fails.
            if (VulnerabilityScheduledTaskIds.Any(id => 
                !tasksData.Any(t => t.Id == id && t.IsActive)) ||
                    !GetValue($"{TaskNextExecutionTime}.{VulnerabilityScanScheduledTaskId}", 1).IsFutureDateTime())
                {
                Log.Warn(
                    "Elements VM endpoint agent task is not present in the scheduler. Please verify whether the agent has been properly enabled on the portal.");
                return false;
            }

            return true;
        }

        internal bool IsSubscriptionValid()
        {
            return GetValue(SubscriptionValidSettingName, false);
        }

        /// <summary>
        /// The default stands in when the setting is absent or unreadable: Ok if the module is
        /// considered enabled, otherwise Disabled.
        /// </summary>
        private RadarProductStatus GetCurrentStatus(bool isRadarEnabled = true)
        {
            return GetValue(MainStatusSettingName, isRadarEnabled ? RadarProductStatus.Ok : RadarProductStatus.Disabled);
        }

        /// <summary>
        /// Non-administrators return without creating an instance, so TryGetInstance reports false
        /// for them every time.
        /// </summary>
        private static async Task InitializeSettingsApi()
        {
            if (!GroupMembership.IsAdministrator())
            {
                if (!_isAlreadyRun)
                {
                    Log.Info("Run with insufficient privileges, thus any further product main status setting would not be feasible.");
                    _isAlreadyRun = true;
                }
                return;
            }

            // The instance must exist before the connection loop, because that loop stores the
            // connection and the attempt counter on it.
            _instance = new CosmosApiUtility();
            var cosmosInitialized = await TryInitializeCosmosApiUntilReached();
            if (!cosmosInitialized)
            {
                _instance = null;
                return;
            }

            try
            {
                _instance._settings = new CachingSettingsApi(
                    new SettingsApi(_instance._cosmos), true);
            }
            catch (Exception ex)
            {
                Log.Error(ex,
                    "Unable to initialize main status settings api. Product status update would not be feasible.");
                _instance = null;
            }
        }

        /// <summary>
        /// Recursive retry. Each failure below the limit bumps the counter, waits one second and
        /// tries again. When the counter equals 100, it logs an error and returns false. A success
        /// resets the counter to zero.
        /// </summary>
        private static async Task<bool> TryInitializeCosmosApiUntilReached()
        {
            try
            {
                _instance._cosmos = new CosmosApi(DefaultScope, AssemblyEntries.AssemblyName);
                _instance._initializeAttemptCounter = 0;
                return true;
            }
            catch (Exception ex)
            {
                if (_instance._initializeAttemptCounter < InitializerAttemptsLimit)
                {
                    if (_instance._initializeAttemptCounter++ < InitializerAttemptsLogLimit)
                    {
                        Log.Debug(ex, "Failed to initialize variable for main status api.");
                    }
                }
                else if (_instance._initializeAttemptCounter == InitializerAttemptsLimit)
                {
                    Log.Error(ex, $"Failed to initialize variable for main status api during {_instance._initializeAttemptCounter} attempts. " + 
                        "No more attemps will be made.");
                    return false;
                }
                await Task.Delay(CosmosInitInterval);
                return await TryInitializeCosmosApiUntilReached();
            }
        }

        #region ISettings general operations

        /// <summary>
        /// Errors are logged and turned into a false result instead of propagating. EnableModule
        /// relies on that return value.
        /// </summary>
        private bool SetValue(string settingName, object targetValue)
        {
            try
            {
                _settings.SetValue<object>(settingName, targetValue);
            }
            catch (Exception ex)
            {
                Log.Error(ex, $"Unable to update {GetShortLogName(settingName)} setting to {targetValue}");
                return false;
            }

            Log.Debug($"Setting {GetShortLogName(settingName)} has been updated to {targetValue}");
            return true;
        }

        /// <summary>
        /// Any read error yields defaultValue. A broken store therefore looks like an absent
        /// setting to every caller.
        /// </summary>
        private T GetValue<T>(string settingName, T defaultValue)
        {
            try
            {
                return _settings.GetValue(settingName, defaultValue);
            }
            catch (Exception ex)
            {
                Log.Error(ex, $"Unable to get value from {GetShortLogName(settingName)} setting.");
                return defaultValue;
            }
        }

        /// <summary>
        /// Keeps only the text after the last dot: "status.common.radar.main_status" becomes
        /// "main_status". With no dot, LastIndexOf gives -1, so the whole name is kept. Null gives
        /// an empty string.
        /// </summary>
        private static string GetShortLogName(string settingFullName)
        {
            return settingFullName?.Substring(
                       settingFullName.LastIndexOf(".", StringComparison.Ordinal) + 1) ?? string.Empty;
        }

        /// <summary>
        /// Leaves the singleton in place with null settings and connection, which TryGetInstance
        /// treats as a signal to rebuild.
        /// </summary>
        private void CleanUp()
        {
            (_settings as IDisposable)?.Dispose();
            _settings = null;

            _cosmos?.Dispose();
            _cosmos = null;
        }

        #endregion ISettings general operations
    }
}

/*
 * Runs one collection-and-report cycle of the agent, start to finish, and records progress in a
 * shared settings store and optional registry debug values. A named single-instance guard stops
 * overlapping runs. The run exits early on command-line arguments, on failed eligibility checks,
 * or on any collection failure. Otherwise the collected data is serialized to JSON and compared
 * with the last cached send through DataCacheUtility. The data is sent through the telemetry API
 * only when it differs, and the cache is rewritten only after a SUCCESSFUL send. Every exit path
 * after eligibility writes a matching main and detailed status through WriteStatuses.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using JalviBex.Api;
using JalviBex.Logging;
using JalviBex.RadarTools.Entities;
using JalviBex.RadarTools.Utilities;
using JalviBex.Tools;
using NLog;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Radar.SystemCollector;
using Radar.SystemCollector.Modes.Implementation.Windows;
using Radar.SystemCollector.Windows.Rea.Implementation;

namespace JalviBex.RadarTools
{
    internal class EntryPoint
    {
        /// <summary>
        /// Shared by Main and WriteStatuses; its writes only land when the registry debug switch is
        /// on.
        /// </summary>
        private static readonly DebugInfoWriter Debug = new DebugInfoWriter();
        
        /// <summary>
        /// The guard picks one of these two names by privilege level, so an elevated run and a
        /// non-elevated run are guarded separately and do not see each other as a prior instance.
        /// </summary>
        private const string AdminRunId = "CE129293-25CA-4CFB-BFBA-F848FB97EAD5";
        private const string UserRunId = "2557B2E6-74DA-46A8-97A6-BBCE78C01759";

        private static readonly Logger Log = LogManager.GetCurrentClassLogger();

        private static SingleInstanceGuard _guard;

        [STAThread]
        public static async Task Main(string[] args)
        {
            CrashDump.EnableCrashDumps();
            using (new LoggingScope(System.IO.Path.Combine("Radar",AssemblyEntries.AssemblyName)))
            {
                var syncResult = string.Empty;
                var attempt = DatapipelineErrorCode.Unknown;

                // The guard stays alive for the whole run. A second process started meanwhile sees
                // IsFirstInstance as false and exits.
                using (_guard = new SingleInstanceGuard(GroupMembership.IsAdministrator() ? AdminRunId : UserRunId))
                {
                    // Any argument at all makes the run exit silently, without a log entry or a
                    // status write.
                    if (!AreArgsValid(args))
                    {
                        return;
                    }

                    if (!_guard.IsFirstInstance)
                    {
                        Log.Warn("Cannot initialize Elements VM Agent run, since another one is in progress. Exiting...");
                        return;
                    }

                    // This check may itself write SubscriptionExpired or ErrorEnabling and set the
                    // main status to Disabled before returning false.
                    if (!IsRadarEligibleToRun())
                    {
                        Log.Warn("Elements VM Agent is not eligible to run. Exiting...");
                        return;
                    }

                    Log.Info("Running JalviBex Elements Vulnerability Management Agent as {0}-bit process.",
                        Environment.Is64BitProcess ? "64" : "32");

                    // Overwrites LastCommandLine with an empty string; it has an effect only when
                    // registry debugging is enabled.
                    Debug.WriteCommandLine(string.Empty);
                    // Cleanup is false so the settings connection stays open for the
                    // detailed-status writes that follow during the run.
                    WriteStatuses(RadarProductStatus.Scanning, RadarProductDetailedStatus.Collecting, "busy", false);

                    WindowsReaDataCollector collectedData;
                    // The specific collector exceptions are caught before the general one, so each
                    // maps to its own detailed status; anything else becomes ErrorOther.
                    try
                    {
                        collectedData = await new ReaMode()
                            .Execute(60)
                            .ConfigureAwait(false);
                    }
                    catch (OperationCanceledException)
                    {
                        Log.Error("Data collection execution has not completed within allowed time, exiting without sending.");
                        WriteStatuses(RadarProductStatus.Error, RadarProductDetailedStatus.ErrorTimeout, "open");
                        return;
                    }
                    catch (Radar.SystemCollector.CustomExceptions.InstalledSoftwareInfoCollectorException)
                    {
                        Log.Error("Data collection execution has failed on installed software gathering, exiting without sending.");
                        WriteStatuses(RadarProductStatus.Error, RadarProductDetailedStatus.ErrorSoftware, "open");
                        return;
                    }
                    catch (Radar.SystemCollector.CustomExceptions.MissingUpdatesInfoCollectorException)
                    {
                        Log.Error("Data collection execution has failed on missing updates gathering, exiting without sending.");
                        WriteStatuses(RadarProductStatus.Error, RadarProductDetailedStatus.ErrorUpdates, "open");
                        return;
                    }
                    catch (Exception ex)
                    {
                        Log.Error(ex, "Data collection execution has failed, exiting without sending.");
                        WriteStatuses(RadarProductStatus.Error, RadarProductDetailedStatus.ErrorOther, "open");
                        return;
                    }

                    WriteDetailedStatus(RadarProductDetailedStatus.Checking);

                    // VersionConverter writes System.Version values as strings in the JSON
                    // payload.
                    var settings = new JsonSerializerSettings();
                    settings.Converters.Add(new VersionConverter());

                    try
                    {
                        syncResult = JsonConvert.SerializeObject(collectedData, settings);
                    }
                    catch (Exception ex)
                    {
                        Log.Error(ex, "Cannot serialize collected endpoint data successfully, exiting without sending.");
                        WriteStatuses(RadarProductStatus.Error, RadarProductDetailedStatus.ErrorSerializing, "open");
                        return;
                    }

                    // A null collector serializes to the literal "null", which is treated as no
                    // data rather than sent.
                    if (syncResult == JsonConvert.Null)
                    {
                        Log.Error("Data collection is empty, exiting without sending.");
                        WriteStatuses(RadarProductStatus.Error, RadarProductDetailedStatus.ErrorNoData, "open");
                        return;
                    }

                    // The comparison runs against the cache written by a previous successful send,
                    // so unchanged data within the allowed time window ends the run with status Ok
                    // and nothing sent.
                    if (!DataCacheUtility.IsSendingRequired(collectedData))
                    {
                        Log.Info("Endpoint data is up to date and hence does not need to be send, exiting...");
                        WriteStatuses(RadarProductStatus.Ok, RadarProductDetailedStatus.Ok, "open");
                        return;
                    }

                    Log.Debug("Endpoint data about to send: " + syncResult);

                    WriteDetailedStatus(RadarProductDetailedStatus.Sending);
                    
                    // The telemetry client is disposed before the result is checked; only the
                    // returned code is kept.
                    using (var datapipeline = new DatapipelineApi())
                    {
                        attempt = datapipeline.Telemetry("local-vuln-scan", "local-vuln-scan-v1", syncResult);

                        Log.Info(
                            "Result of endpoint data sending via telemetry: " +
                            attempt.ToString());
                    }

                    // Any result other than SUCCESSFUL counts as failure, and the cache is left
                    // untouched so the next run sends again.
                    if (attempt != DatapipelineErrorCode.SUCCESSFUL)
                    {
                        WriteStatuses(RadarProductStatus.Error, RadarProductDetailedStatus.ErrorSending, "open");
                        Log.Error("Unable to send endpoint data successfully, exiting...");
                        return;
                    }

                    // The status is written before the cache is saved. If the cache write fails
                    // with UnauthorizedAccessException, the run still counts as successful and the
                    // next run will resend.
                    WriteStatuses(RadarProductStatus.Ok, RadarProductDetailedStatus.Ok, "open");
                    DataCacheUtility.SaveCache(syncResult);
                    Log.Info("JalviBex Elements Vulnerability Management Agent run ended successfully.");
                }
            }
        }

        /// <summary>
        /// Returns true only for a null or empty array. For one argument, Count is 1, so the
        /// expression is !(true), which is false. For null, args?.Count &gt; 0 is false, so the
        /// result is true.
        /// </summary>
        private static bool AreArgsValid(IReadOnlyCollection<string> args)
        {
            return !(args?.Count > 0);
        }

        private static void WriteDetailedStatus(RadarProductDetailedStatus detailedStatus)
        {
            WriteStatuses(null, detailedStatus, null, false);
        }

        /// <summary>
        /// The debug value is written even when the settings store is unavailable. The detailed
        /// status is always written, but the main status only when it is non-null. The cleanup flag
        /// reaches only SetMainStatus, so a null main status never closes the settings connection.
        /// </summary>
        private static void WriteStatuses(RadarProductStatus? mainStatus, 
            RadarProductDetailedStatus detailedStatus, string debugStatus,
                bool cleanup = true)
        {
            if (!string.IsNullOrEmpty(debugStatus))
            {
                Debug.WriteUsageStatus(debugStatus);
            }
            
            if (!CosmosApiUtility.TryGetInstance(out var cosmosApi))
            {
                Log.Warn($"Unable to update main status to {mainStatus}, since main status settings api has not been initialized succesfully.");
                return;
            }

            cosmosApi.SetDetailedStatus(detailedStatus);

            if (mainStatus != null)
            {
                cosmosApi.SetMainStatus(mainStatus.Value, cleanup);
            }
        }

        /// <summary>
        /// Passes when the subscription is valid and the module is either already enabled, or the
        /// scheduler checks pass and enabling succeeds. Any other outcome records a detailed status
        /// and forces the main status to Disabled.
        /// </summary>
        private static bool IsRadarEligibleToRun()
        {
            if (!CosmosApiUtility.TryGetInstance(out var cosmosApi))
            {
                Log.Error("Unable to get Elements VM Agent accessibility setting since settings api has not been initialized succesfully, please try again later.");
                return false;
            }

            if (cosmosApi.IsSubscriptionValid())
            {
                if (cosmosApi.IsModuleEnabled)
                {
                    return true;
                }
                // Reached only when the module is not yet enabled. Enabling is attempted only
                // after the scheduler tasks check out; a failed check or a failed write falls
                // through to ErrorEnabling.
                if (cosmosApi.IsSchedulerSetProperly())
                {
                    if (cosmosApi.EnableModule)
                    {
                        return true;
                    }
                    Log.Warn("Elements VM Agent either cannot be enabled or is run with insufficient privileges, please try again later.");
                }
                WriteDetailedStatus(RadarProductDetailedStatus.ErrorEnabling);
            }
            else
            {
                WriteDetailedStatus(RadarProductDetailedStatus.SubscriptionExpired);
                Log.Warn("Your subscription is no longer valid. Check your current license expiration date.");
            }

            // With isRadarEnabled false, a missing main-status setting reads as Disabled and is
            // not rewritten. The cleanup argument true closes the settings connection.
            cosmosApi.SetMainStatus(RadarProductStatus.Disabled, true, false);
            return false;
        }
    }
}

/*
 * Console entry point that reads action arguments and, for each one it recognises, writes a
 * product setting or bumps a trigger counter through CosmosApi. Main keeps arguments starting with
 * /action=, --action= or -a= (any case), parses the text after the first '=', drops unknown names
 * and runs the mapped handler in argument order, so repeated actions run repeatedly. The firewall,
 * real-time scanning and DeepGuard handlers each open a System-scope CosmosApi and set one boolean
 * to true. The protection handler uses CurrentUser scope and increments one of two counters. The
 * first exception stops the remaining actions and makes the exit code 1.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Security.Principal;
using JalviBex.Api;
using JalviBex.Logging;
using JalviBex.Tools;
using NLog;
using Logger = NLog.Logger;

namespace JalviBex.TurnOn
{
    internal class Program
    {
        enum ProgramAction
        {
            Unknown = 0,
            TurnOnProtection = 1,
            TurnOnFirewall = 2,
            TurnOnDeepGuard = 3,
            TurnOnRealTimeScanning = 4
        }

        /// <summary>
        /// Trigger names hold integer counters that TurnOnProtection increments; the other three
        /// names hold booleans.
        /// </summary>
        private const string _computerSecurityTurnOnProtectionTriggerName = "windows.computer_security.internal.triggers.protection_turn_on";
        private const string _computerSecurityUnloadTurnOnTriggerName = "windows.computer_security.internal.unload_turnon_trigger";
        private const string _firewallEnabledSettingName = "windows.firewall.winfw_enabled";
        private const string _realTimeScanningEnabledSettingName = "windows.realtime_scanning.scanning_enabled";
        private const string _deepGuardEnabledSettingName = "windows.realtime_scanning.deepguard.deepguard_enabled";
        private static readonly string _assemblyName = Assembly.GetEntryAssembly().GetName().Name;
        private static readonly Logger _logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Every enum value except Unknown has a handler here.
        /// </summary>
        private static readonly Dictionary<ProgramAction, Action> _actions = new Dictionary<ProgramAction, Action>
        {
            { ProgramAction.TurnOnProtection, TurnOnProtection },
            { ProgramAction.TurnOnFirewall, TurnOnFirewall },
            { ProgramAction.TurnOnRealTimeScanning, TurnOnRealTimeScanning },
            { ProgramAction.TurnOnDeepGuard, TurnOnDeepGuard }
        };

        static int Main(String[] args)
        {
            CrashDump.EnableCrashDumps();

            // Log output is scoped under "ui" combined with the entry assembly name, and the scope
            // is disposed on both return paths.
            using (new LoggingScope(System.IO.Path.Combine("ui", _assemblyName)))
            {
                try
                {
                    _logger.Debug("Arguments: " + string.Join(" ", args));

                    // The query is lazy, so parsing runs inside the foreach and therefore inside
                    // the try. For example, "--Action=turnOnFirewall" yields "turnOnFirewall",
                    // then TurnOnFirewall; "-a=" yields "" and then Unknown, which is dropped.
                    IEnumerable<ProgramAction> actions = args
                        .Where(a => a.StartsWith("/action=", StringComparison.OrdinalIgnoreCase) ||
                                    a.StartsWith("--action=", StringComparison.OrdinalIgnoreCase) ||
                                    a.StartsWith("-a=", StringComparison.OrdinalIgnoreCase))
                        .Select(a => ParseAction(a.Split('=')[1]))
                        .Where(a => a != ProgramAction.Unknown);

                    foreach (ProgramAction action in actions)
                    {
                        // Unknown is already filtered out, so this check only guards against enum
                        // values added without a handler.
                        if (_actions.ContainsKey(action))
                        {
                            _actions[action].Invoke();
                        }
                    }

                    // Zero is returned even when no argument matched an action.
                    return 0;
                }
                catch (Exception e)
                {
                    _logger.Error(e, "Failed to turn on product features");
                    return 1;
                }
            }
        }

        private static void TurnOnProtection()
        {
            _logger.Debug("Turning on computer protection...");

            using (WindowsIdentity currentUser = WindowsIdentity.GetCurrent())
            using (CosmosApi cosmos = new CosmosApi(CosmosScope.CurrentUser, _assemblyName))
            {
                // A process running as the SYSTEM account bumps the unload trigger; any other user
                // bumps the protection trigger.
                if (currentUser.IsSystem)
                {
                    // A missing value reads as 0, so the first call stores 1 and a later call
                    // turns 1 into 2.
                    int triggerValue = cosmos.GetValue(_computerSecurityUnloadTurnOnTriggerName, 0) + 1;
                    cosmos.SetValue(_computerSecurityUnloadTurnOnTriggerName, triggerValue);
                }
                else
                {
                    int triggerValue = cosmos.GetValue(_computerSecurityTurnOnProtectionTriggerName, 0) + 1;
                    cosmos.SetValue(_computerSecurityTurnOnProtectionTriggerName, triggerValue);
                }
            }
        }

        private static void TurnOnFirewall()
        {
            _logger.Debug("Turning on firewall...");

            using (CosmosApi cosmos = new CosmosApi(CosmosScope.System, _assemblyName))
            {
                cosmos.SetValue(_firewallEnabledSettingName, true);
            }
        }

        private static void TurnOnRealTimeScanning()
        {
            _logger.Debug("Turning on real-time scanning...");

            using (CosmosApi cosmos = new CosmosApi(CosmosScope.System, _assemblyName))
            {
                cosmos.SetValue(_realTimeScanningEnabledSettingName, true);
            }
        }

        private static void TurnOnDeepGuard()
        {
            _logger.Debug("Turning on DeepGuard...");

            using (CosmosApi cosmos = new CosmosApi(CosmosScope.System, _assemblyName))
            {
                cosmos.SetValue(_deepGuardEnabledSettingName, true);
            }
        }

        private static ProgramAction ParseAction(string action)
        {
            // Upper-casing makes the match case-insensitive, so "turnonDeepGuard" maps to
            // TurnOnDeepGuard.
            switch (action.ToUpperInvariant())
            {
                case "TURNONPROTECTION": return ProgramAction.TurnOnProtection;
                case "TURNONFIREWALL": return ProgramAction.TurnOnFirewall;
                case "TURNONDEEPGUARD": return ProgramAction.TurnOnDeepGuard;
                case "TURNONREALTIMESCANNING": return ProgramAction.TurnOnRealTimeScanning;
                default: return ProgramAction.Unknown;
            }
        }
    }
}

/*
 * Adds an infected application to the product's exclusion settings, and can relaunch this program
 * elevated to do so. ExcludeInfectedApplication accepts only riskware and checks that exclusions
 * may be changed. It then appends an ExcludedApp and, unless the alert is Wts, an ExcludedPath,
 * each by reading, modifying and writing back a list setting. RunInExcludeMode is the other half
 * of the flow: an unelevated process starts an elevated copy in exclude-dialog mode and maps that
 * copy's exit code to a ReturnCode.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Reflection;
using JalviBex.Api;
using NLog;

namespace JalviBex.ActionOnInfectionUI
{
    class Excluder
    {
        public Excluder(ISettings settings, ProgramOptions options)
        {
            // Null settings or options throw ArgumentNullException here, so later methods use both
            // fields unguarded.
            _settings = settings ?? throw new ArgumentNullException("settings");
            _options = options ?? throw new ArgumentNullException("options");
        }

        /// <summary>
        /// A missing setting counts as changeable; otherwise it needs CanModify and must not be
        /// ReadOnly.
        /// </summary>
        private bool CanChangeCosmosValue(string settingName)
        {
            try
            {
                var setFlag = _settings.GetFlags(settingName);
                // Both flags are tested bitwise: CanModify must be set and ReadOnly clear, so
                // CanModify|ReadOnly gives false.
                return (setFlag & SettingFlag.CanModify) == SettingFlag.CanModify && (setFlag & SettingFlag.ReadOnly) != SettingFlag.ReadOnly;
            }
            catch (SettingNotFoundException)
            {
                // Setting not found
                return true;
            }
        }

        public bool ExcludeInfectedApplication()
        {
            try
            {
                var infection = _options.Infection;
                if (infection.InfectionType != InfectionType.Riskware)
                {
                    _logger.Warn("Attempt to exclude not riskware application");
                    return false;
                }

                // Writability is judged from the admin exclusion setting, while the writes below
                // go to the two internal settings.
                if (!CanChangeCosmosValue(ExcludedPathsByAdminSettingName))
                {
                    _logger.Warn("Exclusions are readonly");
                    return false;
                }

                // Apps are written before paths. If the paths write throws, the app entry is
                // already saved and the catch still returns false.
                AddToExludedApps(infection);
                AddToExludedPaths(infection);
                return true;
            }
            catch (Exception exc)
            {
                _logger.Error(exc, "Failed to exclude application");
            }
            return false;
        }

        private void AddToExludedApps(Infection infection)
        {
            List<ExcludedApp> excludedList = new List<ExcludedApp>();
            try
            {
                // A missing setting starts an empty list. Any other read failure propagates to the
                // catch in ExcludeInfectedApplication.
                excludedList = _settings.GetValue<List<ExcludedApp>>(ExcludedAppsSettingName);
            }
            catch (SettingNotFoundException)
            {
                excludedList = new List<ExcludedApp>();
            }

            var app = ExcludedApp.FromInfection(infection);
            // Duplicates are found with CompareTo, so if a case variant of the same Name and Type
            // is already listed, nothing is written.
            foreach (var existing in excludedList)
            {
                if (existing.CompareTo(app) == 0)
                {
                    return;
                }
            }
            excludedList.Add(app);
            _settings.SetValue<List<ExcludedApp>>(ExcludedAppsSettingName, excludedList);
        }

        private void AddToExludedPaths(Infection infection)
        {
            // don't exclude WTS applications
            if (infection.AlertType == AlertType.Wts)
            {
                return;
            }

            List<ExcludedPath> excludedList = new List<ExcludedPath>();
            try
            {
                excludedList = _settings.GetValue<List<ExcludedPath>>(ExcludedPathsSettingName);
            }
            catch (SettingNotFoundException)
            {
                excludedList = new List<ExcludedPath>();
            }

            // Uses the same backslash-joined path that the exclude dialog shows, with Type "file".
            var path = ExcludedPath.FromInfection(infection);
            foreach (var existing in excludedList)
            {
                if (existing.CompareTo(path) == 0)
                {
                    return;
                }
            }
            excludedList.Add(path);
            _settings.SetValue<List<ExcludedPath>>(ExcludedPathsSettingName, excludedList);
        }

        public static ReturnCode RunInExcludeMode(string infectionJson)
        {
            // The entry assembly's location is tried first, then the file of the process's main
            // module.
            string executablePath = Assembly.GetEntryAssembly()?.Location;
            if (string.IsNullOrEmpty(executablePath))
            {
                executablePath = Process.GetCurrentProcess().MainModule.FileName;
                if (string.IsNullOrEmpty(executablePath))
                {
                    _logger.Error("Failed to get executable path");
                    return ReturnCode.Error;
                }
            }

            var startProcessInfo = new ProcessStartInfo(executablePath);
            // The "runas" verb asks Windows to start the copy with administrator rights.
            startProcessInfo.Verb = "runas";
            string argument = "/ExcludeDialog=" + infectionJson;
            // The whole argument, prefix included, is encoded as one string. ProgramOptions
            // decodes each argument with StringUtils.FromBase64 before it matches the
            // "/ExcludeDialog=" prefix.
            startProcessInfo.Arguments = StringUtils.ToBase64(argument);
            try
            {
                var process = Process.Start(startProcessInfo);
                // Blocks the calling thread until the elevated copy exits, then casts its exit
                // code straight to ReturnCode.
                process.WaitForExit();
                _logger.Debug($"Exit code from exclude mode: {process.ExitCode}");
                return (ReturnCode)process.ExitCode;
            }
            catch (Win32Exception windowsException)
            {
                // The operation was canceled by the user
                if (windowsException.NativeErrorCode == 1223)
                {
                    _logger.Info("Elevation was cancelled by the user");
                }
                else
                {
                    _logger.Error($"Failed to launch excluder process, error: {windowsException.NativeErrorCode}");
                }
            }
            catch (Exception e)
            {
                _logger.Error(e, "Failed to launch excluder process");
            }

            // Every launch failure, including the user cancelling elevation, ends here as
            // ReturnCode.Error.
            return ReturnCode.Error;
        }

        private ISettings _settings;
        private ProgramOptions _options;
        const string ExcludedPathsByAdminSettingName = "windows.scanning_exclusions.excluded_paths_by_admin";
        const string ExcludedAppsSettingName = "windows.computer_security.internal.excluded_apps";
        const string ExcludedPathsSettingName = "windows.computer_security.internal.excluded_paths";
        private static Logger _logger = LogManager.GetCurrentClassLogger();
    }
}

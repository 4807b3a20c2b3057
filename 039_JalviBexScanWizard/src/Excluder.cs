/*
 * Turns the scan's exclusions into excluded-app entries and adds them to a system setting in one
 * of two ways. In the normal UI, the same executable is relaunched with the runas verb and
 * /AppExclusions arguments while the main window is hidden. When that child exits, the event is
 * moved to the UI thread, the window is restored and ExcludeDone reports whether the exit code was
 * 0. In ExcludeApps mode, the process merges the entries into the setting itself. Both paths read
 * from the current App's ScanTaskData.
 */
using JalviBex.Api;
using JalviBex.ScanWizard.View;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Windows;
using System.Windows.Interop;

namespace JalviBex.ScanWizard
{
    public class ExcludeEventArgs : EventArgs
    {
        public bool Result { get; set; }
    }

    /// Handles running the UAC elevated process that writes to the cosmos settings
    public class Excluder : CosmosApiConsumer
    {
        static private readonly NLog.Logger _logger = NLog.LogManager.GetCurrentClassLogger();

        private const string ExcludedAppsSetting = "windows.computer_security.internal.excluded_apps";

        private Process _elevatedExcluder = null;

        public event EventHandler<ExcludeEventArgs> ExcludeDone;

        private static ScanningTaskData ScanTaskData { get { return ((App)Application.Current).ScanTaskData; } }

        /// <summary>
        /// Returns true when there is nothing to exclude, when the direct merge succeeded or when
        /// the child was started. In the last case the final outcome arrives later through
        /// ExcludeDone. False means the launch or the direct write failed.
        /// </summary>
        public bool HandleInfections()
        {
            if (ScanTaskData.Exclusions != null)
            {
                var infections = GetExcludedApps();
                if (infections.Count > 0)
                {
                    if (((App)Application.Current).Options.UIMode == ProgramOptions.ScanMode.ExcludeApps)
                    {
                        if (!ExcludeInfections(infections))
                            return false;
                    }
                    else if (!LaunchExcluder(infections))
                    {
                        return false;
                    }
                }
            }

            return true;
        }

        protected virtual bool LaunchExcluder(List<ExcludedApp> excludedInfections)
        {
            var appPath = GetApplicationPath();
            if (string.IsNullOrEmpty(appPath))
            {
                _logger.Error("Failed to get executable path");
                return false;
            }

            var param = GenerateCommandLineParameters(excludedInfections);
            var args = "/AppExclusions " + param;

            var startInfo = new ProcessStartInfo(appPath)
            {
                Verb = "runas",
                Arguments = args
            };

            try
            {
                _logger.Info("Launching " + appPath + " " + args);

                // The window is hidden before the start. ExcluderDone shows it again after the
                // child exits, and the catch paths below show it again when starting throws.
                SetMainWindowState(false);
                // EnableRaisingEvents must be set for Exited to fire at all.
                _elevatedExcluder = new Process() { StartInfo = startInfo, EnableRaisingEvents = true };
                _elevatedExcluder.Exited += ExcluderExited;

                return StartProcess(_elevatedExcluder);
            }
            catch (System.ComponentModel.Win32Exception ex) // Do not count used clicked UAC no
            {
                // The code treats native error 1223 as the user declining the UAC prompt and logs
                // it as information rather than as an error.
                if (ex.NativeErrorCode == 1223)
                {
                    _logger.Info("Elevation was cancelled by the user");
                }
                else
                {
                    _logger.Error($"Failed to launch process, error {ex.NativeErrorCode}");
                }
            }
            catch (Exception e)
            {
                _logger.Error(e, "Failed to launch process");
            }
            SetMainWindowState(true);
            return false;
        }

        /// <summary>
        /// StartProcess, GetProcessExitCode, MoveToUIThread and SetMainWindowState are virtual, so
        /// a subclass can replace the process and window calls.
        /// </summary>
        protected virtual bool StartProcess(Process p)
        {
            if (p == null)
                throw new ArgumentNullException(nameof(p));
            return p.Start();
        }

        protected virtual int GetProcessExitCode(Process p)
        {
            if (p == null)
                throw new ArgumentNullException(nameof(p));
            return p.ExitCode;
        }

        /// <summary>
        /// Exited is raised off the UI thread. The handler therefore only reads the exit code and
        /// unsubscribes, then posts ExcluderDone to the dispatcher, because ExcluderDone touches
        /// the main window.
        /// </summary>
        private void ExcluderExited(object sender, EventArgs e)
        {
            var p = sender as Process;
            if (p != null)
            {
                var exitCode = GetProcessExitCode(p);
                _logger.Info($"Process done. Result={exitCode}");
                p.Exited -= ExcluderExited;
                MoveToUIThread(() => { ExcluderDone(exitCode); });
            }
        }

        /// <summary>
        /// Lets a subclass drive the exit path for a given process without a real Exited event.
        /// </summary>
        protected void InvokeExcluderExited(Process p)
        {
            ExcluderExited(p, new EventArgs());
        }

        protected virtual void MoveToUIThread(Action a)
        {
            Application.Current.Dispatcher.BeginInvoke(a);
        }

        /// <summary>
        /// Restores the window, then raises ExcludeDone with Result true only for exit code 0, then
        /// disposes the held process and clears the field.
        /// </summary>
        protected void ExcluderDone(int exitCode)
        {
            SetMainWindowState(true);
            ExcludeDone?.Invoke(this, new ExcludeEventArgs() { Result = (exitCode == 0) });
            if (_elevatedExcluder != null)
            {
                _elevatedExcluder.Dispose();
                _elevatedExcluder = null;
            }
        }

        protected virtual void SetMainWindowState(bool visible)
        {
            if (visible)
            {
                Application.Current.MainWindow.Visibility = Visibility.Visible;
                Application.Current.MainWindow.ShowInTaskbar = true;
            }
            else
            {
                Application.Current.MainWindow.Visibility = Visibility.Hidden;
                Application.Current.MainWindow.ShowInTaskbar = false;
            }
        }

        // Generates file1|name1|type1 file2|name2|type2 ... fileN|nameN|typeN
        protected static string GenerateCommandLineParameters(List<ExcludedApp> excludedInfections)
        {
            if (excludedInfections == null)
                throw new ArgumentNullException(nameof(excludedInfections));
            var arguments = new List<string>();
            foreach (var app in excludedInfections)
            {
                arguments.Add("\"" + app.FileName + "|" + app.Name + "|" + app.Type + "\"");
            }
            return string.Join(" ", arguments);
        }

        /// <summary>
        /// Prefers the entry assembly's location and falls back to the main module's file name when
        /// that is null or empty.
        /// </summary>
        protected static string GetApplicationPath()
        {
            var path = Assembly.GetEntryAssembly()?.Location;
            if (string.IsNullOrEmpty(path))
            {
                path = Process.GetCurrentProcess().MainModule.FileName;
            }
            return path;
        }

        /// <summary>
        /// Upper-cases only the first character, using the current culture: "adware" becomes
        /// "Adware". Null or empty input gives an empty string.
        /// </summary>
        private static string Capitalize(string s)
        {
            if (string.IsNullOrEmpty(s))
            {
                return string.Empty;
            }
            return char.ToUpper(s[0], CultureInfo.CurrentCulture) + s.Substring(1);
        }

        /// <summary>
        /// Expects Exclusions to be non-null, which HandleInfections checks before calling. Each
        /// entry keeps its name and file name and gets a capitalised type.
        /// </summary>
        protected static List<ExcludedApp> GetExcludedApps()
        {
            var infections = new List<ExcludedApp>();
            foreach (var infection in ScanTaskData.Exclusions)
            {
                var exclusion = new ExcludedApp(infection.InfectionName, Capitalize(infection.InfectionType), infection.InfectionFileName);
                infections.Add(exclusion);
            }
            return infections;
        }

        /// <summary>
        /// Returns true only when the merged setting was written. Every exception is logged and
        /// gives false.
        /// </summary>
        private bool ExcludeInfections(List<ExcludedApp> infections)
        {
            bool result = false;
            // Runs in the already elevated process; an AccessDenied error means elevation was
            // refused and is treated as cancellation.
            try
            {
                var settings = new SettingsApi(GetSettingsProvider("ScanWizardExcluder"));
                AppendInfectionsToExistingExclusions(settings, infections);

                LogAddedExclusions(infections);
                result = true;
            }
            catch (CosmosException ex)
            {
                if (ex.ErrorCode == CosmosErrorCode.AccessDenied)
                {
                    _logger.Info("User cancelled elevation");
                }	
                else
                {
                    _logger.Error($"Cosmos exception: error code={ex.ErrorCode}, '{ex}'");
                }
            }
            catch(Exception ex)
            {
                _logger.Error($"General exception: {ex}");
            }
            return result;
        }

        /// <summary>
        /// Read errors other than a missing setting are rethrown to the caller. The set uses
        /// ExcludedAppComparer, so apps match by Name and Type and entries already present win. For
        /// example, existing Foo/Adware at a.exe plus new Foo/Adware at b.exe and Bar/Worm yields
        /// Foo/Adware at a.exe and Bar/Worm. Duplicates within the old list also collapse, and the
        /// whole merged set is written back.
        /// </summary>
        protected static void AppendInfectionsToExistingExclusions(ISettings settings, List<ExcludedApp> infections)
        {
            if (settings == null)
                throw new ArgumentNullException(nameof(settings));

            List<ExcludedApp> oldExclusions;
            try
            {
                oldExclusions = settings.GetValue<List<ExcludedApp>>(ExcludedAppsSetting);
            }
            catch(SettingNotFoundException)
            {
                _logger.Debug("Excluded apps setting not found: creating a new one");
                oldExclusions = new List<ExcludedApp>();
            }
            catch (Exception ex)
            {
                _logger.Error($"Failed to read excluded apps setting: '{ex}'");
                throw;
            }

            var allExclusions = new HashSet<ExcludedApp>(oldExclusions, new ExcludedAppComparer());
            allExclusions.UnionWith(infections);
            settings.SetValue(ExcludedAppsSetting, allExclusions);
        }

        /// <summary>
        /// The count is taken from the input list, so apps that were already in the setting are
        /// also counted and named as added.
        /// </summary>
        private static void LogAddedExclusions(List<ExcludedApp> infections)
        {
            _logger.Info($"Added {infections.Count} apps to exclusions:");
            foreach (var app in infections)
            {
                _logger.Info($"  {app.Name}");
            }
        }
    }
}

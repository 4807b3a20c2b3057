/*
 * Keeps the list of enabled data guard vaults from the windows.access_control settings and reloads
 * it when those settings change or when a vault's path is created, deleted or renamed on disk.
 * Settings and file system callbacks are forwarded to the dispatcher of the thread that
 * constructed the object, so state and property notifications are handled on that thread. Each
 * UpdateVaults call rebuilds the FileSystemWatcher set from the current vault paths and raises a
 * change for Vaults. Dispose removes the settings subscription and disposes all watchers.
 */
using JalviBex.Tools;
using JalviBex.UI.AppFileControl.Model;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Threading;
using ISettings = JalviBex.Api.ISettings;
using SubscriptionId = JalviBex.Api.SubscriptionId;
using ISettingChangedHandler = JalviBex.Api.SettingChangedHandler;
using System.Collections;

namespace JalviBex.UI.AppFileControl.ViewModel
{
    internal sealed class DataGuardVaultsViewModel : NotifyPropertyChangedBase, IDisposable
    {
        private ISettings _settings;
        private readonly SubscriptionId _subscription;
        private List<System.IO.FileSystemWatcher> _watchers = new List<System.IO.FileSystemWatcher>();
        /// <summary>
        /// Captured at construction, so the object has to be created on the thread whose dispatcher
        /// should handle its callbacks.
        /// </summary>
        private readonly Dispatcher _dispatcher = Dispatcher.FromThread(Thread.CurrentThread);
        private IReadOnlyList<VaultInfo> _vaults = Array.Empty<VaultInfo>();


        public DataGuardVaultsViewModel(ISettings settings)
        {
            _settings = settings ?? throw new ArgumentNullException(nameof(settings));
            _subscription = _settings.Subscribe(
                "windows.access_control",
                AccessControlSettingsChangeHandler);
            UpdateVaults();
        }

        private void AccessControlSettingsChangeHandler(string settingName)
        {
            if (!_dispatcher.CheckAccess())
            {
                // Re-queues the same handler with the setting name on the owning dispatcher and
                // returns, so the rest runs on that thread.
                _dispatcher.BeginInvoke(new ISettingChangedHandler(AccessControlSettingsChangeHandler), settingName);
                return;
            }

            // AreVaultsEnabled is re-raised for every change the subscription delivers, while the
            // vault list is only reloaded for the three names below.
            base.RaisePropertyChanged(nameof(AreVaultsEnabled));

            if (settingName == "windows.access_control.vaults" ||
                settingName == "windows.access_control.activated" ||
                settingName == "windows.access_control.enabled")
            {
                UpdateVaults();
            }
        }

        private bool IsActivated => _settings.GetValue("windows.access_control.activated", false);

        private bool IsEnabled => _settings.GetValue("windows.access_control.enabled", false);

        public bool AreVaultsEnabled
        {
            get
            {
                // Read from application resources, not from settings; a missing resource or a
                // non-bool value counts as disabled.
                var value = System.Windows.Application.Current.TryFindResource("AppFileControl.DataGuardVaults") as bool?;
                return value.HasValue && value.Value;
            }
        }

        public IReadOnlyList<VaultInfo> Vaults => _vaults;

        private void UpdateVaults()
        {
            // Both the activated and the enabled flags must be true; the default passed for each
            // is false.
            if (!IsActivated || !IsEnabled)
            {
                _vaults = Array.Empty<VaultInfo>();
            }
            else
            {
                _vaults = _settings
                    .GetValue("windows.access_control.vaults", new List<VaultInfo>())
                    .Where(x => x.IsEnabled)
                    .ToList();
            }

            StartWatchingVaultsChanges();
            RaisePropertyChanged(nameof(Vaults));
        }

        /// <summary>
        /// Example: two vaults listing %USERPROFILE%\Docs and the same path already expanded yield
        /// that directory once; the comparison ignores case.
        /// </summary>
        private IEnumerable<string> VaultsPaths
            => _vaults.SelectMany(x => x.Paths)
                .Select(x => Environment.ExpandEnvironmentVariables(x))
                .Distinct(StringComparer.OrdinalIgnoreCase);

        private void StartWatchingVaultsChanges()
        {

            // Dispose current watchers
            foreach (var watcher in _watchers)
            {
                watcher.Dispose();
            }
            _watchers.Clear();

            // Startup new watchers
            foreach (var vaultPath in VaultsPaths)
            {
                var existingPath = vaultPath;
                try
                {
                    // Climbs to the nearest existing ancestor, so a vault folder that does not
                    // exist yet is watched from above and its creation is seen. Example: if
                    // C:\Data\Vault is missing but C:\Data exists, C:\Data is watched with
                    // subdirectories.
                    while (existingPath != null && !Directory.Exists(existingPath))
                    {
                        existingPath = Path.GetDirectoryName(existingPath);
                    }
                }
                catch (Exception)
                {
                    // A path whose parent lookup throws is skipped without a watcher.
                    continue;
                }

                // Null means no ancestor exists up to the root, so nothing is watched for that
                // path.
                if (existingPath == null)
                {
                    continue;
                }

                // Several vault paths can resolve to the same existing directory; only one watcher
                // per directory is created.
                if (!_watchers.Where(x => string.Equals(x.Path, existingPath, StringComparison.OrdinalIgnoreCase)).Any())
                {
                    var watcher = new System.IO.FileSystemWatcher(existingPath);
                    watcher.Created += ChangedFileSystemHandler;
                    watcher.Deleted += ChangedFileSystemHandler;
                    watcher.Renamed += RenamedFileSystemHandler;
                    watcher.IncludeSubdirectories = true;
                    watcher.EnableRaisingEvents = true;
                    _watchers.Add(watcher);
                }
            }
        }

        private void RenamedFileSystemHandler(object sender, RenamedEventArgs e)
        {
            if (_dispatcher != null && !_dispatcher.CheckAccess())
            {
                _dispatcher.BeginInvoke(new RenamedEventHandler(RenamedFileSystemHandler), sender, e);
                return;
            }

            // Only an event whose new or old full path equals a vault path triggers a reload;
            // changes to files inside a vault do not.
            if (VaultsPaths
                .Where(x => string.Equals(x, e.FullPath, StringComparison.OrdinalIgnoreCase) || string.Equals(x, e.OldFullPath, StringComparison.OrdinalIgnoreCase))
                .Any())
            {
                UpdateVaults();
            }
        }

        private void ChangedFileSystemHandler(object sender, FileSystemEventArgs e)
        {
            if (_dispatcher != null && !_dispatcher.CheckAccess())
            {
                _dispatcher.BeginInvoke(new FileSystemEventHandler(ChangedFileSystemHandler), sender, e);
                return;
            }

            if (VaultsPaths.Where(x => string.Equals(x, e.FullPath, StringComparison.OrdinalIgnoreCase))
                .Any())
            {
                UpdateVaults();
            }
        }

        public void Dispose()
        {
            _settings?.Unsubscribe(_subscription);
            _settings = null;
            foreach (var watcher in _watchers)
            {
                watcher.Dispose();
            }
            _watchers.Clear();
        }
    }
}

/*
 * Backs the main window with two update-list view models, one whose selected rows can be installed
 * and one showing requested installations, plus scan, install, reboot, open-log and elevate
 * commands whose availability comes from CanExecuteInfo checks. A one-second DispatcherTimer
 * drives the refreshing: each tick reloads both lists with the trimmed filter text, then
 * recomputes the busy, reboot-required and log-available flags that the bindings read. Installing
 * queues the selected update IDs with the agent runner and at once shows flagged clones on the
 * installations list. Each action runs through the error reporter with its own failure message.
 */
namespace JalviBex.SwupUI.ViewModel
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Windows.Input;
    using System.Windows.Threading;
    using JalviBex.OneClient;
    using JalviBex.SwupUI.Helpers;
    using JalviBex.SwupUI.Model;
    using JalviBex.Tools;
    using ElevateCurrentApplicationCommand = JalviBex.Wpf.Commands.ElevateCurrentApplicationCommand;

    /// <summary>
    /// View model for the "root" UI that is loaded with the app.
    /// </summary>
    internal class MainWindowViewModel : NotifyPropertyChangedBase
    {
        private readonly ISwupAgentRunner _swupAgentRunner;

        private readonly IOperatingSystemServices _operatingSystemServices;

        private readonly IErrorReporter _errorReporter;

        private readonly CanExecuteInfoProvider _canExecuteInfoProvider;

        private readonly string _actionLogFilePath;

        /// <summary>
        /// Started at the end of the constructor; because it is a DispatcherTimer, ticks run on the
        /// dispatcher thread, so the observable lists are changed there.
        /// </summary>
        private readonly DispatcherTimer _dispatcherTimer = new();

        private bool _isRebootRequired;

        private bool _isSwupAgentInWorkingState;

        private int _activeTabIndex;

        private bool _isLogFileAvailable;

        public MainWindowViewModel(
            UpdateListViewModel updateInstallationsViewModel,
            UpdateListViewModel updatesToInstallViewModel,
            ISwupMiscSettings swupMiscSettings,
            ISwupAgentRunner swupAgentRunner,
            IOperatingSystemServices operatingSystemServices,
            IErrorReporter errorReporter,
            CanExecuteInfoProvider canExecuteInfoProvider)
        {
            this._swupAgentRunner = swupAgentRunner;
            this._operatingSystemServices = operatingSystemServices;
            this._errorReporter = errorReporter;
            this._canExecuteInfoProvider = canExecuteInfoProvider;
            this.SwupMiscSettings = swupMiscSettings;
            // Read once here and cached; unlike the list view models, this view model does not
            // query admin rights again afterwards.
            this.IsAdministrator = GroupMembership.IsAdministrator();

            this.UpdateInstallations = updateInstallationsViewModel;
            this.UpdatesToInstall = updatesToInstallViewModel;

            this.ScanForMissingUpdatesCommand = new RelayCommand(
                _ => this.OnScanForMissingUpdates(),
                _ => this.CanScanForMissingUpdates());

            this.InstallSelectedUpdatesCommand = new RelayCommand(
                _ => this.OnInstallSelectedUpdates(),
                _ => this.CanInstallSelectedUpdates());

            this.RebootCommand = new RelayCommand(
                _ => this.OnReboot(),
                _ => this._canExecuteInfoProvider.Available());

            this.OpenLogFile = new RelayCommand(
                _ => this.OnOpenLogFile(),
                _ => this._canExecuteInfoProvider.Available());

            // Assigned to the field, not the property, so the callback given in the
            // IsRebootRequired setter does not run during construction.
            this._isRebootRequired = this.SwupMiscSettings.IsRebootRequired();
            // Until the to-install list has finished its first load, the agent counts as working,
            // which blocks scanning.
            this._isSwupAgentInWorkingState = !updatesToInstallViewModel.DataLoadingCompleted;

            this.ElevateCurrentProcessCommand = new ElevateCurrentApplicationCommand();

            // Resolves to RootSystemDataPath\Log\swup\ActionLog.log; each timer tick checks for
            // this file to set IsLogFileAvailable.
            this._actionLogFilePath = Path.Combine(Resolvers.RootSystemDataPath, "Log\\swup", "ActionLog.log");
            this._dispatcherTimer.Interval = TimeSpan.FromSeconds(1);
            this._dispatcherTimer.Tick += this.OnDispatcherTimerTick;
            this._dispatcherTimer.Start();
        }

        public UpdateListViewModel UpdateInstallations { get; set; }

        public UpdateListViewModel UpdatesToInstall { get; set; }

        public RelayCommand ScanForMissingUpdatesCommand { get; set; }

        public RelayCommand InstallSelectedUpdatesCommand { get; set; }

        public ICommand ElevateCurrentProcessCommand { get; set; }

        public RelayCommand RebootCommand { get; set; }

        public RelayCommand OpenLogFile { get; set; }

        public ISwupMiscSettings SwupMiscSettings { get; set; }

        public bool IsAdministrator { get; }

        public string FilteringText { get; set; } = string.Empty;

        public bool IsRebootRequired
        {
            get => this._isRebootRequired;
            // The third argument hands UpdateInstallations.OnRebootRequired to Set; per that
            // method's summary, it marks the displayed installations as waiting for reboot.
            set => this.Set(ref this._isRebootRequired, value, this.UpdateInstallations.OnRebootRequired);
        }

        public bool IsSwupAgentInWorkingState
        {
            get => this._isSwupAgentInWorkingState;
            set => this.Set(ref this._isSwupAgentInWorkingState, value);
        }

        public int ActiveTabIndex
        {
            get => this._activeTabIndex;
            set => this.Set(ref this._activeTabIndex, value);
        }

        public bool IsLogFileAvailable
        {
            get => this._isLogFileAvailable;
            set => this.Set(ref this._isLogFileAvailable, value);
        }

        /// <summary>
        /// Checks run in a fixed order and the first failure wins: for a non-admin user while the
        /// agent is busy, the reason given is NoAdminRights. The reboot test queries the settings
        /// directly rather than the cached flag.
        /// </summary>
        private CanExecuteInfo CanScanForMissingUpdates()
        {
            if (!this.IsAdministrator)
            {
                return this._canExecuteInfoProvider.NoAdminRights();
            }

            if (this.IsSwupAgentInWorkingState)
            {
                return this._canExecuteInfoProvider.SwupIsBusy();
            }

            if (this.SwupMiscSettings.IsRebootRequired())
            {
                return this._canExecuteInfoProvider.RebootIsPending();
            }

            return this._canExecuteInfoProvider.Available();
        }

        /// <summary>
        /// Unlike scanning, installing is not blocked while the agent is busy or a reboot is
        /// pending; only admin rights and at least one ticked row in the filtered to-install list
        /// are required.
        /// </summary>
        private CanExecuteInfo CanInstallSelectedUpdates()
        {
            if (!this.IsAdministrator)
            {
                return this._canExecuteInfoProvider.NoAdminRights();
            }

            if (!this.UpdatesToInstall.FilteredUpdateList.Any(item => item.IsSelectedForUpdate))
            {
                return this._canExecuteInfoProvider.NothingIsSelected();
            }

            return this._canExecuteInfoProvider.Available();
        }

        private void OnInstallSelectedUpdates()
        {
            var updatesSelectedToInstall = this.UpdatesToInstall.FilteredUpdateList
                .Where(item => item.IsSelectedForUpdate)
                .ToList();

            if (updatesSelectedToInstall.Any())
            {
                var updateIdsToInstall = updatesSelectedToInstall.Select(item => item.UpdateId).ToList();
                this._errorReporter.WithErrorHandling(
                    () =>
                    {
                        this._swupAgentRunner.AddToDeploymentQueue(updateIdsToInstall);

                        // Each selected item is shallow-cloned and marked IsFake, so the queued
                        // updates appear on the installations tab at once.
                        var fakeUpdates = new List<UpdateItem>();
                        foreach (var selectedFakeUpdate in updatesSelectedToInstall)
                        {
                            var fakeUpdate = selectedFakeUpdate.ShallowClone();
                            fakeUpdate.IsFake = true;
                            fakeUpdates.Add(fakeUpdate);
                        }

                        // Existing rows and clones are merged and sorted by status stage, then by
                        // name; the collection is then cleared and refilled in place rather than
                        // replaced, so bindings keep the same instance and
                        // AnyUpdatesAvailableForDisplay is recomputed on each change.
                        var updatedListToDisplay = this.UpdateInstallations.FilteredUpdateList
                            .Concat(fakeUpdates)
                            .OrderBy(item => item.Status.Stage)
                            .ThenBy(item => item.Name)
                            .ToList();

                        this.UpdateInstallations.FilteredUpdateList.Clear();
                        foreach (var item in updatedListToDisplay)
                        {
                            this.UpdateInstallations.FilteredUpdateList.Add(item);
                        }

                        // switch to installations tab
                        this.ActiveTabIndex = 1;
                    },
                    "SwupUI.ErrorMessage_InstallationRequestFailed".LoadString());

                // Runs after the error-handled block and unticks the originals, so
                // CanInstallSelectedUpdates reports NothingIsSelected until the user picks again.
                foreach (var item in updatesSelectedToInstall)
                {
                    item.IsSelectedForUpdate = false;
                }
            }
        }

        private void OnScanForMissingUpdates()
        {
            this._errorReporter.WithErrorHandling(
                () => { this._swupAgentRunner.RunScan(); },
                "SwupUI.ErrorMessage_ScanForUpdatesFailed".LoadString());
        }

        private void OnReboot()
        {
            this._errorReporter.WithErrorHandling(
                () => { this._operatingSystemServices.RequestReboot(); },
                "SwupUI.ErrorMessage_RebootRequestFailed".LoadString());
        }

        private void OnOpenLogFile()
        {
            this._errorReporter.WithErrorHandling(
                () => this._actionLogFilePath.Open(),
                "Failed to open action log");
        }

        /// <summary>
        /// Both lists are refreshed before the flags because RefreshUpdateList sets
        /// DataLoadingCompleted, which the busy flag reads.
        /// </summary>
        private void OnDispatcherTimerTick(object sender, EventArgs args)
        {
            this._errorReporter.WithErrorHandling(() =>
            {
                // Trimming makes a filter of " foo " match the same rows as "foo".
                var filteringText = this.FilteringText.Trim();

                this.UpdateInstallations.RefreshUpdateList(filteringText);

                this.UpdatesToInstall.RefreshUpdateList(filteringText);

                // Busy while the to-install list has not loaded yet or the agent runner reports
                // that it is running.
                this.IsSwupAgentInWorkingState = !this.UpdatesToInstall.DataLoadingCompleted
                                                 || this._swupAgentRunner.IsRunning();

                this.IsRebootRequired = this.SwupMiscSettings.IsRebootRequired();

                this.IsLogFileAvailable = File.Exists(this._actionLogFilePath);
            });
        }
    }
}

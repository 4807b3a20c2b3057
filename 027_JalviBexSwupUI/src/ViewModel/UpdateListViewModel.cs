namespace JalviBex.SwupUI.ViewModel
{
    using System.Collections.ObjectModel;
    using System.Collections.Specialized;
    using System.Linq;
    using JalviBex.SwupUI.Model;
    using JalviBex.Tools;
    using JalviBex.SwupUI.Helpers;
    using System;

    /// <summary>
    /// View model for update list contents.
    /// </summary>
    internal class UpdateListViewModel : NotifyPropertyChangedBase
    {
        private readonly IUpdateListRefresher _updateListRefresher;

        private readonly ISwupAgentRunner _swupAgentRunner;

        private readonly IOperatingSystemServices _operatingSystemServices;

        private readonly IErrorReporter _errorReporter;

        private readonly CanExecuteInfoProvider _canExecuteInfoProvider;

        private bool _anyUpdatesAvailableForDisplay;

        private bool _dataLoadingCompleted;

        public UpdateListViewModel(
            IUpdateListRefresher updateListRefresher,
            ISwupAgentRunner swupAgentRunner,
            IOperatingSystemServices operatingSystemServices,
            IErrorReporter errorReporter,
            CanExecuteInfoProvider canExecuteInfoProvider,
            bool areUpdatesSelectable,
            bool updatesMightHaveStatus)
        {
            this._updateListRefresher = updateListRefresher;
            this._swupAgentRunner = swupAgentRunner;
            this._operatingSystemServices = operatingSystemServices;
            this._errorReporter = errorReporter;
            this._canExecuteInfoProvider = canExecuteInfoProvider;
            this.AreUpdatesSelectable = areUpdatesSelectable;
            this.UpdatesMightHaveStatus = updatesMightHaveStatus;

            // Keeps AnyUpdatesAvailableForDisplay in step with every add, remove and clear,
            // including the refill done for queued installs.
            this.FilteredUpdateList.CollectionChanged += this.OnFilteredUpdateListChanged;

            this.RetryFailedInstallationCommand = new RelayCommand(
                updateItem => this.OnRetryFailedInstallation((UpdateItem)updateItem),
                _ => this.CanRetryFailedInstallations());

            this.OpenInstallationLogsFolderCommand = new RelayCommand(
                updateItem => this.OnOpenInstallationLogsFolderCommand((UpdateItem)updateItem),
                _ => new CanExecuteInfo(true, string.Empty));
        }

        private void OnFilteredUpdateListChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Becomes false once the list is empty, for example right after the Clear that starts
            // a refill.
            this.AnyUpdatesAvailableForDisplay = this.FilteredUpdateList.Any();
        }

        public ObservableCollection<UpdateItem> FilteredUpdateList { get; set; }
            = new ObservableCollection<UpdateItem>();

        public bool AreUpdatesSelectable { get; }

        public bool UpdatesMightHaveStatus { get; }

        /// <summary>
        /// Gets or sets a value indicating whether any update is available
        /// for display using current filter parameters. It is set to false
        /// in cases when the <see cref="FilteredUpdateList"/> is empty.
        /// </summary>
        public bool AnyUpdatesAvailableForDisplay
        {
            get => this._anyUpdatesAvailableForDisplay;
            set => this.Set(ref this._anyUpdatesAvailableForDisplay, value);
        }

        public bool DataLoadingCompleted
        {
            get => this._dataLoadingCompleted;
            set => this.Set(ref this._dataLoadingCompleted, value);
        }

        public CanExecuteInfo CanSelectUpdates
        {
            get
            {
                if (!this._operatingSystemServices.IsAdministrator)
                {
                    return this._canExecuteInfoProvider.NoAdminRights();
                }

                return this._canExecuteInfoProvider.Available();
            }
        }

        public RelayCommand RetryFailedInstallationCommand { get; set; }

        public RelayCommand OpenInstallationLogsFolderCommand { get; set; }

        /// <summary>
        /// It marks displayed updates as waiting for reboot if system state requires.
        /// </summary>
        public void OnRebootRequired()
        {
            // Flags every listed item regardless of stage, placeholders included.
            foreach (var fakeUpdate in this.FilteredUpdateList)
            {
                fakeUpdate.Status.IsRebootRequired = true;
            }
        }

        /// <summary>
        /// Refreshes the content of source <see cref="ObservableCollection{UpdateItem}"/>
        /// according to provided filter parameters. All new update items should be added
        /// to the bottom of the list; otherwise <see cref="Newtonsoft.Json.JsonConvert"/>
        /// will be confused about update properties loading order.
        /// </summary>
        /// <param name="filteringText">Filter to narrow the list of updates.</param>
        public void RefreshUpdateList(string filteringText = "")
        {
            this.RefreshUpdateList(this.FilteredUpdateList, filteringText);
        }

        /// <summary>
        /// Refreshes the content of source <see cref="ObservableCollection{UpdateItem}"/>
        /// according to provided filter parameters. All new update items should be added
        /// to the bottom of the list; otherwise <see cref="Newtonsoft.Json.JsonConvert"/>
        /// will be confused about update properties loading order.
        /// </summary>
        /// <param name="currentUpdateList">An instance of the source update list.</param>
        /// <param name="filteringText">Filter to narrow the list of updates.</param>
        private void RefreshUpdateList(ObservableCollection<UpdateItem> currentUpdateList, string filteringText = "")
        {
            // The refresher mutates the bound collection in place instead of replacing it, so
            // bindings and the CollectionChanged subscription stay valid.
            this._updateListRefresher.Refresh(currentUpdateList, filteringText);
            // Set after the first refresh returns, even when it yields an empty list; if Refresh
            // throws, the flag stays false.
            this.DataLoadingCompleted = true;
        }

        private void OnRetryFailedInstallation(UpdateItem updateItem)
        {
            this._errorReporter.WithErrorHandling(
                () =>
                {
                    // On queue failure the item is not marked IsFake, so it keeps its failed
                    // appearance.
                    this._swupAgentRunner.AddToDeploymentQueue(new[] { updateItem.UpdateId });
                    updateItem.IsFake = true;
                },
                "SwupUI.ErrorMessage_InstallationRetryFailed".LoadString());
        }

        private void OnOpenInstallationLogsFolderCommand(UpdateItem updateItem)
        {
            this._errorReporter.WithErrorHandling(
                () =>
            {
                // Rechecked here because the command can execute whenever a parameter is given,
                // regardless of the button's visibility.
                if (updateItem.IsInstallationLogAvailable)
                {
                    // The logs path must form an absolute URI, otherwise the Uri constructor
                    // throws and the error reporter handles it.
                    ExplorerShell.LaunchUrl(new Uri(updateItem.InstallationLogsPath));
                }
            },
            "SwupUI.ErrorMessage_OpenLogsFailed".LoadString());
    }

        private CanExecuteInfo CanRetryFailedInstallations()
        {
            if (!this._operatingSystemServices.IsAdministrator)
            {
                return this._canExecuteInfoProvider.NoAdminRights();
            }

            return this._canExecuteInfoProvider.Available();
        }
    }
}

/*
 * Builds the window's whole view-model graph when the window is constructed and makes it the data
 * context, then disposes the objects it registered once the window closes. Construction runs
 * inside the error reporter, with the start-failure message and rethrow requested. One caching
 * settings layer, one agent runner, one set of OS services and one error reporter are shared by
 * two update lists and the main view model. The help command looks for a specific merged resource
 * dictionary to reach a help manager.
 */
using JalviBex.Api;
using JalviBex.SwupUI.Helpers;
using JalviBex.SwupUI.ViewModel;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;

namespace JalviBex.SwupUI
{
    public partial class MainWindow : Window
    {
        #region Initialization

        public MainWindow()
        {
            InitializeComponent();

            // The reporter is created first because view-model construction is wrapped by it and
            // receives it as a dependency.
            _errorReporter = new ErrorReporter(this);

            _errorReporter.WithErrorHandling(delegate
            {
                DataContext = ConstructViewModel();
            },
            ResourcesHelper.LoadString("SwupUI.ErrorMessage_ApplicationStartFailed"),
            rethrow: true);
        }

        protected override void OnClosed(EventArgs e)
        {
            // Disposes in the reverse of registration order, so later-created objects are released
            // before the ones they were built on.
            foreach (var disposable in _disposables.Reverse())
            {
                disposable.Dispose();
            }

            base.OnClosed(e);
        }

        private void OnCloseCommand(object sender, ExecutedRoutedEventArgs e)
        {
            Close();
        }

        private void OnHelpCommand(object sender, ExecutedRoutedEventArgs e)
        {
            // Only a dictionary whose exact runtime type is Latebound.Resources matches, since
            // GetType equality excludes subclasses; if none matches, the command does nothing.
            foreach (var resourceDictionary in Application.Current.Resources.MergedDictionaries)
            {
                if (resourceDictionary.GetType() == typeof(Latebound.Resources))
                {
                    var manager = ((Latebound.Resources)resourceDictionary).Manager;
                    // The first matching dictionary ends the search whether or not it has a
                    // manager, so later dictionaries are never consulted.
                    if (manager == null)
                    {
                        return;
                    }

                    manager.ShowHelp("IDHELP_DIA_SWUP");
                    return;
                }
            }
        }

        /// <summary>
        /// Every provider below is built once and passed to both list view models, so the installed
        /// and to-install lists read the same settings and use the same agent runner.
        /// </summary>
        private object ConstructViewModel()
        {
            // Providers

            var cosmosApi = new CosmosApi(CosmosScope.System, "SwupUI");
            // Only this object is registered for disposal on close; the wrappers built on it are
            // not.
            _disposables.Add(cosmosApi);

            // All settings objects and the list loader read through this one caching wrapper
            // rather than the raw API.
            var cachingCosmosApi = new CachingSettingsApi(cosmosApi, true);

            var swupMiscSettings = new SwupMiscSettings(cachingCosmosApi);
            var swupPmProxySettings = new SwupPmProxySettings(cachingCosmosApi);
            var lastScanninigTimeProvider = new LastScanningTimeProvider(swupMiscSettings);
            var updateListLoader = new UpdateListLoader(cachingCosmosApi, lastScanninigTimeProvider);
            // One runner instance is shared by both list view models and the main view model.
            var swupAgentRunner = new SwupAgentRunner(swupMiscSettings, _errorReporter);
            var operatingSystemServices = new OperatingSystemServices(_errorReporter);
            var resourceLoader = new ResourceLoader();
            var canExecuteInfoProvider = new CanExecuteInfoProvider(resourceLoader);

            // Update list viewmodel

            var updateListRefresher = new UpdateListRefresher(
                () => updateListLoader.LoadUpdateInstallations(),
                swupMiscSettings,
                swupPmProxySettings,
                operatingSystemServices,
                canExecuteInfoProvider);

            // The installations list is not selectable and shows each update's status; the
            // to-install list below is selectable and shows none.
            var updateListVm = new UpdateListViewModel(
                updateListRefresher,
                swupAgentRunner,
                operatingSystemServices,
                _errorReporter,
                canExecuteInfoProvider,
                areUpdatesSelectable: false,
                updatesMightHaveStatus: true);

            // Available update list viewmodel

            var availableUpdateListRefresher = new UpdateListRefresher(
                () => updateListLoader.LoadUpdatesToInstall(),
                swupMiscSettings,
                swupPmProxySettings,
                operatingSystemServices,
                canExecuteInfoProvider);

            // Differs from the installations list only in its refresher, whose loader returns
            // updates to install, and in its selection and status flags.
            var availableUpdateListVm = new UpdateListViewModel(
                availableUpdateListRefresher,
                swupAgentRunner,
                operatingSystemServices,
                _errorReporter,
                canExecuteInfoProvider,
                areUpdatesSelectable: true,
                updatesMightHaveStatus: false);

            // Main window viewmodel

            var mainWindowVm = new MainWindowViewModel(
                updateListVm,
                availableUpdateListVm,
                swupMiscSettings,
                swupAgentRunner,
                operatingSystemServices,
                _errorReporter,
                canExecuteInfoProvider);

            return mainWindowVm;
        }

        #endregion

        #region Private Member

        /// <summary>
        /// Assigned in the constructor before any view-model code runs, because most providers take
        /// it as a dependency.
        /// </summary>
        private ErrorReporter _errorReporter;
        /// <summary>
        /// Objects owned by the window that OnClosed disposes; registration order matters because
        /// disposal runs in reverse.
        /// </summary>
        private readonly IList<IDisposable> _disposables = new List<IDisposable>(); 

        #endregion
    }
}

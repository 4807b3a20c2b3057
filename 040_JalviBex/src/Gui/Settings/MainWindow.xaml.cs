/*
 * Hosts the settings UI in one window whose content starts as a splash view and is then replaced
 * by the main view. The window restores its saved position when constructed and saves it when
 * closing, both under one user setting name. Once its native handle exists, it hooks copy-data
 * messages, so tab options sent by a second instance are parsed and passed to the main view's tab
 * selection.
 */
using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Input;
using System.Windows.Markup;
using JalviBex.Api;
using JalviBex.Settings.UI;
using JalviBex.Tools;

namespace JalviBex.Gui.Settings
{
    public sealed partial class MainWindow : IDisposable, IComponentConnector
    {
        public MainWindow(ISettings userSettings)
        {
            InitializeComponent();
            _userSettings = userSettings;
            // Restoring in the constructor sets position and startup location before the window is
            // first shown.
            WindowStateManager.RestoreState(this, userSettings, PositionDataSettingName);
        }

        public void Dispose()
        {
            if (_mainView is not null)
            {
                _mainView.Dispose();
                _mainView = null;
            }

            if (_windowMessageHook is not null)
            {
                _windowMessageHook.Dispose();
                _windowMessageHook = null;
            }
        }

        #region Public Instance Methods
        
        #region SplashView
        public void ShowSplashView()
        {
            Content = new SplashView();
        }
        #endregion SplashView

        #region  SyvoTraView

        public void ShowMainView(ISettings systemSettings, ISettings userSettings)
        {
            _mainView = new MainView(systemSettings, userSettings);
            Content = _mainView;
        }
        public void OnSelectTabRequest(string data)
        {
            // Split with no arguments breaks on whitespace, so "/SelectedTab=Net
            // /SelectedTabParams=x" becomes two arguments, giving tab "Net" and parameters "x".
            var programOptions = new ProgramOptions(data.Split());
            SelectTab(programOptions.SelectedTab, programOptions.SelectedTabParams);
        }

        public void SelectTab(string selectedTab, string selectedTabParams)
        {
            // Before ShowMainView has run there is no main view, and the request is dropped.
            _mainView?.SelectTab(selectedTab, selectedTabParams);
        }
        #endregion SyvoTraView
        #endregion Public Instance Methods

        #region Protected Instance Methods

        #region Events

        protected override void OnSourceInitialized(EventArgs e)
        {
            base.OnSourceInitialized(e);
            // The hook needs the window handle, which exists from this point on; it is kept so
            // Dispose can release it.
            _windowMessageHook = this.AddWindowMessageCopyDataHook(
                App.SYVOTRA_USERDATA_ID,
                OnSelectTabRequest);
        }

        protected override void OnClosing(CancelEventArgs e)
        {
            base.OnClosing(e);
            // A failure to save is only logged, so the settings store never blocks closing.
            try
            {
                WindowStateManager.SaveState(
                    this,
                    _userSettings,
                    PositionDataSettingName);
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "Failed to save window state.");
            }
        }

        #endregion Events
        #endregion Protected Instance Methods
        #region Event Handlers

        #region Event Handlers

        private void CloseExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            Close();
        }

        private void HelpExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            // Help is shown for the selected plugin, so the window is brought forward first.
            if (!IsActive)
                Activate();

            // Open relevant content
            _mainView.ShowHelp();
        }

        #endregion Event Handlers

        #endregion Event Handlers
        #region Private Instance Fields

        // List the globally used objects here.
        private static NLog.Logger _logger = NLog.LogManager.GetCurrentClassLogger();
        
        #endregion Private Instance Fields
        #region Private Instance Fields

        private ISettings _userSettings;

        #endregion Private Instance Fields

        // Setting names
        private const string PositionDataSettingName = "windows.internal.ui.settings_window.position";
        
        private MainView _mainView;
        private IDisposable _windowMessageHook;
    }
}

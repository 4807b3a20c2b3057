/*
 * Scanning settings page that builds a ScanningSettingsViewModel over both the system and the user
 * settings and keeps it for its event handlers. The handlers act only once CreateDataContext has
 * set that field. The start-mode radio buttons write the StartMode of the scheduled scanning
 * settings, and a change of the scan selection enables the day combo box.
 */
using System;
using System.Windows;
using JalviBex.UI.Settings.ViewModel;
using JalviBex.UI.Settings.Model;
using System.Windows.Controls;

namespace JalviBex.UI.Settings.View
{
    [SettingsPluginAttribute("ScanningSettingsView", 20, HelpTopic = "SETTINGS_SCANNING_SETTINGS")]
    public sealed partial class ScanningSettingsView : SettingsPluginView
    {
        /// <summary>
        /// Null until CreateDataContext runs; both handlers allow for that.
        /// </summary>
        ScanningSettingsViewModel _scanningSettingsViewModel;
        SettingsContext _settingsContext;

        public ScanningSettingsView(SettingsContext context)
        {
            _settingsContext = context;

            InitializeComponent();
        }

        public override String Title
        {
            get
            {
                return TryFindResource("Settings.ScanningSettings.Title") as String ?? "►Scanning settings";
            }
        }

        public override FrameworkElement Icon
        {
            get
            {
                return Resources["ScanningSettingsViewIcon"] as FrameworkElement;
            }
        }

        /// <summary>
        /// Any exception, such as the view model not existing yet, is swallowed, so the selection
        /// change then has no effect.
        /// </summary>
        private void PerformScanSelectionChanged(object sender, EventArgs e)
        {
            try
            {
                _scanningSettingsViewModel.IsSelectedDayComboBoxEnabled = true;
            }
            catch(Exception)
            {
            }
        }

        /// <summary>
        /// The start mode radio buttons write the mode their Tag names ("time", "after_idle").
        /// </summary>
        private void StartModeChecked(object sender, RoutedEventArgs e)
        {
            var mode = (sender as FrameworkElement)?.Tag as string;
            // Checked can arrive while the XAML is still loading, before the view model exists; a
            // missing Tag is also ignored.
            if (_scanningSettingsViewModel != null && mode != null)
            {
                _scanningSettingsViewModel.ScheduledScanningSettings.StartMode = mode;
            }
        }

        protected override Object CreateDataContext()
        {
            _scanningSettingsViewModel = new ScanningSettingsViewModel(_settingsContext.SystemSettings, _settingsContext.UserSettings);
            return _scanningSettingsViewModel;
        }
    }
}

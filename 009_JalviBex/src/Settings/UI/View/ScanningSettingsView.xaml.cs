/*
 * Code-behind of the scanning settings page, which builds a ScanningSettingsViewModel from both
 * system and user settings and keeps its own reference so the selection handler can reach it
 * without going through DataContext.
 */
using System;
using JalviBex.Settings.UI.ViewModel;
using JalviBex.UI.Settings;

namespace JalviBex.Settings.UI.View
{
    [SettingsPlugin("ScanningSettingsView", 20, HelpTopic = "SETTINGS_SCANNING_SETTINGS")]
    public sealed partial class ScanningSettingsView : SettingsPluginView
    {
        private ScanningSettingsViewModel _scanningSettingsViewModel;
        private SettingsContext _settingsContext;

        public ScanningSettingsView(SettingsContext context)
        {
            _settingsContext = context;
            InitializeComponent();
        }

        public override string Title { get { return TryFindResource("Settings.ScanningSettings.Title") as string ?? "►Scanning settings"; } }

        public override System.Windows.FrameworkElement Icon { get { return Resources["ScanningSettingsViewIcon"] as System.Windows.FrameworkElement; } }

        private void PerformScanSelectionChanged(object sender, EventArgs e)
        {
            // The field stays null until CreateDataContext runs; any exception from setting the
            // flag, including that case, is caught and ignored.
            var viewModel = _scanningSettingsViewModel;
            try
            {
                viewModel.IsSelectedDayComboBoxEnabled = true;
            }
            catch (Exception)
            {
            }
        }

        protected override object CreateDataContext()
        {
            // Stored before being returned so PerformScanSelectionChanged works on the same
            // instance that is bound to the view.
            _scanningSettingsViewModel = new ScanningSettingsViewModel(_settingsContext.SystemSettings, _settingsContext.UserSettings);
            return _scanningSettingsViewModel;
        }
    }
}

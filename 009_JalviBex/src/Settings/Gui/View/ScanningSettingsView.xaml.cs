/*
 * WPF settings page for scanning options that creates its view model from the shared context's
 * system settings on first load, keeps the vertical scroll position between unload and reload, and
 * disposes the view model when the view is disposed. Selecting a scan target enables the day
 * selector through the view model.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using JalviBex.Settings.Api;
using JalviBex.Settings.Gui.ViewModel;
using JalviBex.Settings.UI;
using NLog;
using System.Diagnostics.CodeAnalysis;

namespace JalviBex.Settings.Gui.View
{
    /// <summary>
    /// Interaction logic for ScanningSettingsView.xaml
    /// </summary>
    [SettingsPlugin("ScanningSettingsView", 30)]
    public sealed partial class ScanningSettingsView : UserControl, ISettingsView, IDisposable
    {
        /// <summary>
        /// Saved on each unload and restored on each load, so returning to the page keeps its
        /// scroll position.
        /// </summary>
        private double _scrollOffset;

        private ScanningSettingsViewModel _scanningSettingsViewModel;

        private SettingsContext _settingsContext;

        /// <summary>
        /// Keeps a reload after unloading from building a second view model.
        /// </summary>
        private bool _loaded;

        public ScanningSettingsView(SettingsContext context)
        {
            _settingsContext = context;
            InitializeComponent();
            Loaded += LoadedHandler;
            Unloaded += UnloadedHandler;
        }

        public void Dispose()
        {
            (DataContext as IDisposable)?.Dispose();
            // Clears the binding so the view no longer refers to the disposed view model.
            DataContext = null;
        }

        /// <summary>
        /// Falls back to a fixed title when the resource is missing or not a string.
        /// </summary>
        string ISettingsView.Title => TryFindResource("Settings.ScanningSettings.Title") as string ?? "►Scanning settings";

        bool ISettingsView.IsVisible => true;

        UserControl ISettingsView.View => this;

        FrameworkElement ISettingsView.Icon => Resources["ScanningSettingsViewIcon"] as FrameworkElement;

        object ISettingsView.Parameters { get; set; }

        private void LoadedHandler(object sender, RoutedEventArgs e)
        {
            if (!_loaded)
            {
                _scanningSettingsViewModel = new ScanningSettingsViewModel(_settingsContext.SystemSettings);
                DataContext = _scanningSettingsViewModel;
                _loaded = true;
            }
            _scrollViewer.ScrollToVerticalOffset(_scrollOffset);
        }

        private void UnloadedHandler(object sender, RoutedEventArgs e)
        {
            _scrollOffset = _scrollViewer.VerticalOffset;
        }

        private void PerformScanSelectionChanged(object sender, EventArgs e)
        {
            // Any exception is swallowed; before the first load the view model is still null, so
            // the assignment throws and is caught here.
            try
            {
                //as soon as user selects a scan target, the Selected Day combobox is enabled.
                _scanningSettingsViewModel.IsSelectedDayComboBoxEnabled = true;
            }
            catch(Exception )
            { }
           
        }
    }
}

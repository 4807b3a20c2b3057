/*
 * Backs the virus protection settings page. On its first Loaded event it creates a
 * VirusProtectionViewModel from the context's system settings as DataContext, and it keeps the
 * vertical scroll offset across Unloaded/Loaded cycles. Dispose disposes that view model, if it is
 * disposable, and detaches it.
 */
using JalviBex.Settings.Gui.ViewModel;
using JalviBex.Settings.UI;
using System;
using System.Windows;
using System.Windows.Controls;

namespace JalviBex.Settings.Gui.View
{
    /// <summary>
    /// Interaction logic for VirusProtectionView.xaml
    /// </summary>
    [SettingsPlugin("VirusProtectionView", 10)]
    public sealed partial class VirusProtectionView : UserControl, ISettingsView
    {
        private double _scrollOffset;
        private SettingsContext _settingsContext;
        private bool _loaded;

        public VirusProtectionView(SettingsContext context)
        {
            _settingsContext = context;
            InitializeComponent();
            Loaded += LoadedHandler;
            Unloaded += UnloadedHandler;
        }

        public void Dispose()
        {
            (DataContext as IDisposable)?.Dispose();
            DataContext = null;
        }

        /// <summary>
        /// Title and Icon are public here; Icon is typed as Canvas and is null if the resource is
        /// some other element type.
        /// </summary>
        public string Title => TryFindResource("Settings.VirusProtection.Title") as string ?? "►Virus protection";
        public Canvas Icon => Resources["VirusProtectionViewIcon"] as Canvas;

        bool ISettingsView.IsVisible => true;
        FrameworkElement ISettingsView.Icon => Resources["VirusProtectionViewIcon"] as FrameworkElement;
        UserControl ISettingsView.View => this;
        object ISettingsView.Parameters { get; set; }

        private void LoadedHandler(object sender, RoutedEventArgs e)
        {
            // Only the first Loaded creates the view model; later loads reuse it.
            if (!_loaded)
            {
                DataContext = new VirusProtectionViewModel(_settingsContext.SystemSettings);
                _loaded = true;
            }
            _scrollViewer.ScrollToVerticalOffset(_scrollOffset);
        }

        private void UnloadedHandler(object sender, RoutedEventArgs e)
        {
            // Saved here and reapplied in LoadedHandler.
            _scrollOffset = _scrollViewer.VerticalOffset;
        }
    }
}

/*
 * Privacy settings page that always reports itself as visible and creates its view model from the
 * context's system settings on the first Loaded event, then reuses it. The scroll position is
 * saved on Unloaded and reapplied on every Loaded. Dispose releases the view model when it
 * implements IDisposable and then clears DataContext.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using JalviBex.Settings.Gui.ViewModel;
using JalviBex.Settings.UI;

namespace JalviBex.Settings.Gui.View
{
    [SettingsPlugin("PrivacyView", 60)]
    public sealed partial class PrivacyView : UserControl, ISettingsView, IDisposable
    {
        private double _scrollOffset;
        private SettingsContext _settingsContext;
        private bool _loaded;

        public PrivacyView(SettingsContext context)
        {
            _settingsContext = context;
            this.InitializeComponent();
            this.Loaded += LoadedHandler;
            this.Unloaded += UnloadedHandler;
        }

        public void Dispose()
        {
            (this.DataContext as IDisposable)?.Dispose();
            this.DataContext = null;
        }

        /// <summary>
        /// Falls back to a literal title when the resource lookup yields no string.
        /// </summary>
        string ISettingsView.Title => this.TryFindResource("Settings.Privacy.Title") as string ?? "►Privacy";
        bool ISettingsView.IsVisible => true;
        FrameworkElement ISettingsView.Icon => Resources["PrivacyViewIcon"] as FrameworkElement;
        UserControl ISettingsView.View => this;
        object ISettingsView.Parameters { get; set; }

        private void LoadedHandler(object sender, System.Windows.RoutedEventArgs e)
        {
            if (!_loaded)
            {
                this.DataContext = new PrivacyViewModel(_settingsContext.SystemSettings);
                _loaded = true;
            }
            // Runs on every load, including the first, when the saved offset is still 0 and the
            // view starts at the top.
            _scrollViewer.ScrollToVerticalOffset(_scrollOffset);
        }

        private void UnloadedHandler(object sender, System.Windows.RoutedEventArgs e)
        {
            _scrollOffset = _scrollViewer.VerticalOffset;
        }
    }
}

/*
 * Settings page whose visibility is read once from a system setting, defaulting to true, and whose
 * view model is built from the context's system settings on the first Loaded event. Unloaded
 * stores the scroll position and each later Loaded restores it, so the page keeps its place when
 * shown again. Dispose releases the view model and clears the binding source.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using JalviBex.Settings.Gui.ViewModel;
using JalviBex.Settings.UI;

namespace JalviBex.Settings.Gui.View
{
    [SettingsPlugin("InternetProtectionView", 20)]
    public sealed partial class InternetProtectionView : UserControl, ISettingsView, IDisposable
    {
        private readonly bool _visible = true;
        private double _scrollOffset;
        private SettingsContext _settingsContext;
        private bool _loaded;

        public InternetProtectionView(SettingsContext context)
        {
            _settingsContext = context;
            this.InitializeComponent();
            // Read once, after InitializeComponent, so a later change to the setting does not
            // change IsVisible for this instance.
            _visible = context.SystemSettings.GetValue<bool>("windows.browsing_protection.activated", true);
            this.Loaded += LoadedHandler;
            this.Unloaded += UnloadedHandler;
        }

        public void Dispose()
        {
            (this.DataContext as IDisposable)?.Dispose();
            this.DataContext = null;
        }

        string ISettingsView.Title => this.TryFindResource("Settings.InternetProtection.Title") as string ?? "►Internet protection";
        bool ISettingsView.IsVisible => _visible;
        UserControl ISettingsView.View => this;
        FrameworkElement ISettingsView.Icon => Resources["InternetProtectionViewIcon"] as FrameworkElement;

        object ISettingsView.Parameters { get; set; }

        private void LoadedHandler(object sender, System.Windows.RoutedEventArgs e)
        {
            // One view model is kept across unload and reload cycles instead of a new one being
            // built on each return.
            if (!_loaded)
            {
                this.DataContext = new InternetProtectionViewModel(_settingsContext.SystemSettings);
                _loaded = true;
            }
            _scrollViewer.ScrollToVerticalOffset(_scrollOffset);
        }

        private void UnloadedHandler(object sender, System.Windows.RoutedEventArgs e)
        {
            _scrollOffset = _scrollViewer.VerticalOffset;
        }
    }
}

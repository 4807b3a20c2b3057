/*
 * Backs the Updates settings page. On its first Loaded event it builds an UpdatesViewModel from
 * the context's system settings and makes it the DataContext, and it restores the scroll position
 * saved at the last Unloaded. It also supplies a filter for the package list. When the page
 * becomes visible and the Parameters string contains "CheckNow", it queues the view model's
 * CheckNow command once.
 */
using JalviBex.Settings.Gui.ViewModel;
using JalviBex.Settings.UI;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Threading;

namespace JalviBex.Settings.Gui.View
{
    /// <summary>
    /// Interaction logic for UpdatesView.xaml
    /// </summary>
    [SettingsPlugin("UpdatesView", 40)]
    public sealed partial class UpdatesView : UserControl, ISettingsView
    {
        private double _scrollOffset;
        private SettingsContext _settingsContext;
        private bool _loaded;

        public UpdatesView(SettingsContext context)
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
        /// Falls back to the literal title when the resource is absent or is not a string.
        /// </summary>
        string ISettingsView.Title => TryFindResource("Settings.AutomaticUpdates.Downloads.Title") as string ?? "►Updates";
        bool ISettingsView.IsVisible => true;
        FrameworkElement ISettingsView.Icon => Resources["UpdatesViewIcon"] as FrameworkElement;
        UserControl ISettingsView.View => this;
        object ISettingsView.Parameters { get; set; }

        private void LoadedHandler(object sender, RoutedEventArgs e)
        {
            // The flag keeps a single view model across repeated Loaded events, so returning to
            // the page keeps the same DataContext and its state.
            if (!_loaded)
            {
                DataContext = new UpdatesViewModel(_settingsContext.SystemSettings);
                _loaded = true;
            }
            // Moves back to the offset recorded in UnloadedHandler; on first load that offset is
            // 0, the top.
            _scrollViewer.ScrollToVerticalOffset(_scrollOffset);
        }

        private void UnloadedHandler(object sender, RoutedEventArgs e)
        {
            _scrollOffset = _scrollViewer.VerticalOffset;
        }

        private void PackageFilter(object sender, FilterEventArgs e)
        {
            if (e.Item is Guts2Package p)
            {
                // A package is listed only when both timestamps are nonzero; one with
                // TimeDownloaded set but TimeSubscribed 0 is hidden.
                e.Accepted = p.TimeDownloaded != 0 && p.TimeSubscribed != 0;
            }
        }

        private void UserControl_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            ISettingsView thisView = this;
            object param = thisView.Parameters;
            bool becameVisible = (bool)e.NewValue;

            if (param == null || !becameVisible)
            {
                return;
            }

            if (string.IsNullOrEmpty(param as string) == false
                && (param as string).IndexOf("CheckNow") > -1)
            {
                Action a = new Action(() =>
                {
                    (DataContext as UpdatesViewModel).CheckNow.Execute(this);
                });
                // ContextIdle priority defers the command until pending layout and binding work
                // has run, so DataContext is in place by then.
                Dispatcher.BeginInvoke(a, DispatcherPriority.ContextIdle, null);
                // Clearing the parameter stops a later visibility change from running the check
                // again.
                thisView.Parameters = null;
            }
        }
    }
}

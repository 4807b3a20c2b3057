/*
 * Builds the Notifications page of the settings window and registers it as a settings plugin under
 * the name NotificationsView with the value 50. The constructor keeps the settings context, loads
 * the XAML and reads a boolean system setting once to decide whether the page is visible. The view
 * model over the user settings is only created on the first Loaded event. Dispose then releases
 * that view model if it is disposable.
 */
using System;
using System.Windows;
using JalviBex.Settings.UI;
using JalviBex.Settings.Gui.ViewModel;

namespace JalviBex.Settings.Gui.View
{
    [SettingsPlugin("NotificationsView", 50)]
    public sealed partial class NotificationsView : ISettingsView, IDisposable
    {
        /// <summary>
        /// True if this is visible
        /// </summary>
        private readonly bool _visible;

        /// <summary>
        /// The context that holds the settings on which this view can work upon
        /// </summary>
        private SettingsContext _settingsContext;

        /// <summary>
        /// True when the settings available
        /// </summary>
        private bool _loaded;

        public NotificationsView(SettingsContext context)
        {
            _settingsContext = context;
            InitializeComponent();

            // Read once here, so later changes to this system setting do not change IsVisible; a
            // missing key gives false and hides the page.
            _visible = context.SystemSettings.GetValue<bool>(@"windows.secl.login.enabled", false);

            Loaded += LoadedHandler;
        }

        /// <summary>
        /// Before the first Loaded event no view model has been assigned, and the null-conditional
        /// call then does nothing.
        /// </summary>
        public void Dispose()
        {
            (DataContext as IDisposable)?.Dispose();
        }

        private void LoadedHandler(object sender, RoutedEventArgs e)
        {
            // WPF can raise Loaded more than once, so this flag keeps the first view model instead
            // of replacing it.
            if (!_loaded)
            {
                DataContext = new NotificationsViewModel(_settingsContext.UserSettings);
                _loaded = true;
            }
        }

        #region ISettingsView

        bool ISettingsView.IsVisible => _visible;

        FrameworkElement ISettingsView.Icon => TryFindResource("NotificationsViewIcon") as FrameworkElement;

        System.Windows.Controls.UserControl ISettingsView.View => this;

        /// <summary>
        /// Falls back to the literal title when the resource is missing or is not a string.
        /// </summary>
        string ISettingsView.Title => (TryFindResource("Settings.Notifications.Title") as string)
										?? "►Notifications";

        object ISettingsView.Parameters { get; set; }
        #endregion

    }
}

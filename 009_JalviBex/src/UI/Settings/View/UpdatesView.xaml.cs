/*
 * Settings page for automatic updates that builds an UpdatesViewModel from the shared system
 * settings and holds the page's event handlers. A collection filter hides packages with one status
 * value, and the radio buttons copy their proxy type into the view model's update settings.
 * Unchecking authentication empties the credential boxes. When DoAction runs with a parameter
 * containing "CheckNow", it queues the view model's CheckNow command at idle priority and then
 * clears the parameter.
 */
using JalviBex.UI.Settings.ViewModel;
using System;
using System.Windows;
using System.Windows.Threading;
using System.Windows.Data;

namespace JalviBex.UI.Settings.View
{
    /// <summary>
    /// View for a update feature of Satellite
    /// </summary>
    [SettingsPlugin("UpdatesView", 50, HelpTopic = "SETTINGS_UPDATES")]
    public sealed partial class UpdatesView : SettingsPluginView
    {
        /// <summary>
        /// Status value that PackageFilter leaves out of the list; packages with any other status
        /// are shown.
        /// </summary>
        private const uint HiddenPackageStatus = 99;

        private readonly SettingsContext _settingsContext;

        public UpdatesView(SettingsContext context)
        {
            _settingsContext = context;
            InitializeComponent();
        }

        /// <see cref="JalviBex.UI.Settings.SettingsPluginView.Title"/>
        public override string Title
        {
            // TryFindResource returns null when the key is missing, so the title falls back to the
            // marked literal instead of showing nothing.
            get { return TryFindResource("Settings.AutomaticUpdates.Downloads.Title") as string ?? "►Updates"; }
        }

        /// <see cref="JalviBex.UI.Settings.SettingsPluginView.Icon"/>
        public override FrameworkElement Icon
        {
            get { return TryFindResource("UpdatesViewIcon") as FrameworkElement; }
        }

        /// <summary>
        /// Items that are not Guts2Package keep whatever e.Accepted value they arrived with.
        /// </summary>
        private void PackageFilter(object sender, FilterEventArgs e)
        {
            Guts2Package package = e.Item as Guts2Package;
            if (package != null)
            {
                e.Accepted = package.Status != HiddenPackageStatus;
            }
        }

        public override void DoAction()
        {
            string argument = Parameters as string;
            // Ordinal IndexOf matches the token anywhere in the text and is case-sensitive, so
            // "Open;CheckNow" starts a check but "checknow" does not.
            if(!string.IsNullOrEmpty(argument) && argument.IndexOf("CheckNow",StringComparison.Ordinal) > -1 && IsAuaInitialized())
            {
                Action doAction = () =>
                    {
                        UpdatesViewModel vm = DataContext as UpdatesViewModel;
                        vm.CheckNow.Execute(this);
                    };
                // ContextIdle postpones the command until pending higher-priority dispatcher work,
                // such as layout and rendering, has run.
                Dispatcher.BeginInvoke(doAction, System.Windows.Threading.DispatcherPriority.ContextIdle, null);

                //clear the param, we don't want to check after the update is done again
                Parameters = null;
            }
        }


        private bool IsAuaInitialized()
        {
            var viewModel = DataContext as UpdatesViewModel;
            return viewModel.IsAuaInitialized;
        }

        protected override object CreateDataContext()
        {
            return new UpdatesViewModel(_settingsContext.SystemSettings);
        }

        /// <summary>
        /// The proxy option radio buttons write the proxy type their Tag names ("get_from_browser", "custom").
        /// </summary>
        private void ProxyTypeChecked(object sender, RoutedEventArgs e)
        {
            UpdatesViewModel viewModel = DataContext as UpdatesViewModel;
            string proxyType = (sender as FrameworkElement)?.Tag as string;
            // Skips the write when the clicked button's type already matches the stored proxy
            // type.
            if (viewModel != null && proxyType != null && viewModel.UpdateSettings.ProxyType != proxyType)
            {
                viewModel.UpdateSettings.ProxyType = proxyType;
            }
        }

        private void UseAuth_Unchecked(object sender, RoutedEventArgs e)
        {
            UpdatesViewModel viewModel = DataContext as UpdatesViewModel;
            if (viewModel != null)
            {                
                TogglePasswordBox_Password.Clear();
                TextBox_UserName.Clear();
            }
        }
    }
}

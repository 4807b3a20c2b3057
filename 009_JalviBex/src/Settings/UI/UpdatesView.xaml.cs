/*
 * Defines a numeric download status set and the code-behind of the updates settings page, whose
 * data context is an UpdatesViewModel built from the system settings and read back through
 * DataContext by the check-now logic and the auth handler. Typed and pasted input for the proxy
 * port box is limited to text that parses as a 16-bit unsigned number, and a package list filter
 * hides entries whose status is Unknown.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Threading;
using JalviBex.Settings.UI.ViewModel;
using JalviBex.UI.Settings;
using NLog;

namespace JalviBex.Settings.UI
{
    public enum DownloadStatus
    {
        NotInstalled,
        Installed,
        WillTryAgain,
        Failed,
        Processing,
        Canceled,
        Deleted,
        WaitingRestart,
        /// <summary>
        /// Values after WaitingRestart are set explicitly, so the sequence 0 to 7 jumps to 10, 20
        /// and 99; PackageFilter compares statuses as uint against these numbers.
        /// </summary>
        Corrupted = 10,
        NotSupported = 20,
        Unknown = 99
    }
}

namespace JalviBex.Settings.UI.View
{
    /// <summary>
    /// Interaction logic for UpdatesView.xaml
    /// </summary>
    [SettingsPlugin("UpdatesView", 50, HelpTopic = "SETTINGS_UPDATES")]
    public sealed partial class UpdatesView : SettingsPluginView
    {
        private static Logger _logger = LogManager.GetCurrentClassLogger();
        private readonly SettingsContext _settingsContext;

        public UpdatesView(SettingsContext context)
        {
            _settingsContext = context;
            InitializeComponent();
            // Pasting does not raise PreviewTextInput, so pasted text needs this separate check.
            DataObject.AddPastingHandler(ProxyPort, new DataObjectPastingEventHandler(TextBox_PasteHandler));
        }

        public override string Title { get { return TryFindResource("Settings.AutomaticUpdates.Downloads.Title") as string ?? "►Updates"; } }

        public override FrameworkElement Icon { get { return TryFindResource("UpdatesViewIcon") as FrameworkElement; } }

        private void PackageFilter(object sender, FilterEventArgs e)
        {
            var result = e.Item as Guts2Package;
            if (result != null)
            {
                // Only items with status 99 are rejected; items of any other type keep the default
                // acceptance.
                e.Accepted = (result.Status != (uint) DownloadStatus.Unknown);
            }
        }

        public override void DoAction()
        {
            var viewModel = Parameters as string;
            if (!string.IsNullOrEmpty(viewModel) && viewModel.IndexOf("CheckNow") > -1 && IsAuaInitialized())
            {
                Action checkNow = () =>
                {
                    var updatesViewModel = DataContext as UpdatesViewModel;
                    updatesViewModel.CheckNow.Execute(this);
                };
                // Queued at ContextIdle so the command runs after pending layout and input work;
                // clearing Parameters keeps a later DoAction from starting the check again.
                Dispatcher.BeginInvoke(checkNow, DispatcherPriority.ContextIdle);
                Parameters = null;
            }
        }

        private bool IsAuaInitialized()
        {
            var updatesViewModel = DataContext as UpdatesViewModel;
            return updatesViewModel.IsAuaInitialized;
        }

        protected override object CreateDataContext()
        {
            var systemSettings = _settingsContext.SystemSettings;

            return new UpdatesViewModel(systemSettings);
        }

        private void TextBox_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Checks the text as it would read with the new input appended, e.g. "6553" plus "6"
            // gives 65536, which is out of range, so the keystroke is swallowed.
            var txt = (sender as TextBox).Text + e.Text;

            ushort port;
            if (!UInt16.TryParse(txt, out port))
                e.Handled = true;
        }

        private void TextBox_PasteHandler(object sender, DataObjectPastingEventArgs e)
        {
            var str = e.DataObject.GetData(typeof (string)) as string;

            ushort port;
            // The pasted string is checked on its own; a null string from non-text data also fails
            // the parse and cancels the paste.
            if (!UInt16.TryParse(str, out port))
                e.CancelCommand();
        }

        private void UseAuth_Unchecked(object sender, RoutedEventArgs e)
        {
            var unused = DataContext as UpdatesViewModel;

            if (unused == null)
                return;

            // Credentials are cleared when authentication is turned off, but only once a view
            // model is present.
            TogglePasswordBox_Password.Clear();
            TextBox_UserName.Clear();
        }

    }
}

/*
 * Code-behind of the main window that builds the object graph by hand. It opens the CosmosApi and
 * SpApi connections, runs the legacy list migration, creates the antispam and sender list services
 * with their setting names, and sets a MainWindowViewModel as DataContext. Dispose releases both
 * connections, which the window owns.
 */
using System;
using System.Windows;
using JalviBex.Api;
using JetBrains.Annotations;
using NLog;
using JalviBex.EmailScanningSettings.UI.ViewModel;

namespace JalviBex.EmailScanningSettings.UI.View
{
    [UsedImplicitly(ImplicitUseTargetFlags.WithMembers)]
    public sealed partial class MainWindow : IDisposable
    {
        private readonly CosmosApi _cosmosApi;
        private readonly SpApi _spApi;
        private Logger _logger = LogManager.GetCurrentClassLogger();

        public MainWindow()
        {
            _logger.Trace("Main window created");
            // The starting size is a third of the screen height and a quarter of its width, raised
            // to the minimums below: on 1920x1080, 360 and 480 become 480 and 640.
            Height = SystemParameters.PrimaryScreenHeight / 3;
            Width = SystemParameters.PrimaryScreenWidth / 4;
            MinHeight = 480;
            MinWidth = 640;

            InitializeComponent();

            _cosmosApi = new CosmosApi(CosmosScope.System, "EmailScanningSettings.UI");
            _spApi = new SpApi();
            _spApi.Connect();
            var errorReporter = new ErrorReporter(this);
            var resourceLoader = new ResourceLoader();

            var filesystemServices = new FilesystemServices();
            var whitelistedSendersUpdater =
                new EmailSenderListUpdater(_spApi, "sp.current_user.prop.nif2.email_scan.exclusions");
            var blacklistedSendersUpdater =
                new EmailSenderListUpdater(_spApi, "sp.current_user.prop.nif2.email_scan.blocked_senders");

            // Created only for its constructor, which migrates the legacy file into the two user
            // lists through the updaters above; this happens before the sender view models below
            // exist.
            new LegacyBlackWhiteListLoader(filesystemServices, whitelistedSendersUpdater, blacklistedSendersUpdater);
            // The value is read from the status setting, while constraints are checked on the
            // setting that the updater writes.
            var antispamEnabledStateProvider =
                new AntispamEnabledStateProvider(_cosmosApi, "status.windows.email_scanning.spam_control.enabled",
                    "windows.email_scanning.spam_control.enabled");
            var antispamEnabledStateUpdater =
                new AntispamEnabledStateUpdater(_cosmosApi, "windows.email_scanning.spam_control.enabled");
            // Each provider reads user entries from the same name its updater writes, so saved
            // edits show up on the next read.
            var whitelistedSendersViewModel = new SenderListSettingsViewModel(
                new EmailSenderListProvider(_cosmosApi, _spApi, "windows.email_scanning.senders_whitelisted_by_admin",
                    "sp.current_user.prop.nif2.email_scan.exclusions"),
                whitelistedSendersUpdater, errorReporter, resourceLoader);
            var blacklistedSendersViewModel = new SenderListSettingsViewModel(
                new EmailSenderListProvider(_cosmosApi, _spApi, "windows.email_scanning.senders_blacklisted_by_admin",
                    "sp.current_user.prop.nif2.email_scan.blocked_senders"),
                blacklistedSendersUpdater, errorReporter, resourceLoader);
            var applicationServices = new ApplicationServices();

            DataContext = new MainWindowViewModel(antispamEnabledStateProvider, antispamEnabledStateUpdater,
                whitelistedSendersViewModel, blacklistedSendersViewModel, applicationServices, errorReporter,
                resourceLoader);
        }

        public void Dispose()
        {
            _spApi.Dispose();
            _cosmosApi.Dispose();
        }
    }
}

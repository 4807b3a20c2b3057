/*
 * Builds the email scanning settings window and wires its object graph by hand. It creates a
 * regular Cosmos API client, a factory for an elevated one, an SpApi client and a customization
 * reader. From these it builds providers and updaters for the antispam toggle and for the
 * whitelisted and blacklisted sender lists, then hands them to view models and sets the main view
 * model as DataContext. The window title and icon come from the customization reader. The three
 * disposable clients live as long as the window and are released in OnClosed.
 */
using System;
using System.Windows;
using System.Windows.Media.Imaging;
using NLog;

namespace EmailScanningSettingsUI {
    public partial class MainWindow : Window {
        private readonly JalviBex.Api.CosmosApi _cosmosApi;
        private readonly JalviBex.Api.SpApi _spApi;

        private readonly Customization.CustomizationReader _customizationReader;

        private Logger _logger = LogManager.GetCurrentClassLogger();

        public MainWindow() {
            _logger.Trace("Main window created");

            // The window opens at a third of the primary screen height and a quarter of its width,
            // and the minimums stop it shrinking further; on a 1920x1080 screen both give 480x360.
            this.Height = SystemParameters.PrimaryScreenHeight / 3;
            this.Width = SystemParameters.PrimaryScreenWidth / 4;
            this.MinHeight = 360;
            this.MinWidth = 480;

            InitializeComponent();

            _cosmosApi = new JalviBex.Api.CosmosApi(
                JalviBex.Api.CosmosProduct.Safe,
                JalviBex.Api.CosmosScope.System,
                "EmailScanningSettingsUI", false
            );
            // The elevated client is handed over as a factory rather than created here, so it is
            // only built when the enabled-state updater invokes it; it differs from the regular
            // client in its name and its final true argument.
            Func<JalviBex.Api.CosmosApi> elevatedCosmosApiFactory = () => new JalviBex.Api.CosmosApi(
                JalviBex.Api.CosmosProduct.Safe,
                JalviBex.Api.CosmosScope.System,
                "ElevatedEmailScanningSettingsUI", true
            );

            _spApi = new JalviBex.Api.SpApi();

            _customizationReader = new Customization.CustomizationReader();

            // The third argument is the text used when the customization lookup supplies no title.
            Title = _customizationReader.GetString("Localization\\spam-control-ui", "mainTitle", "Email scanning settings");
            LoadTitleBarIcon();

            ErrorReporter errorReporter = new ErrorReporter(this);

            FilesystemServices fileSystem = new FilesystemServices();

            // Each updater writes the same current-user property that the matching provider below
            // reads, so a saved list edit is what the provider returns next time.
            EmailSenderListUpdater whiteListingUpdaterForCurrentUser = new EmailSenderListUpdater(_spApi, "sp.current_user.prop.nif2.email_scan.exclusions");
            EmailSenderListUpdater blackListingUpdaterForCurrentUser = new EmailSenderListUpdater(_spApi, "sp.current_user.prop.nif2.email_scan.blocked_senders");

            LegacyBlackWhiteListLoader legacyLoader = new LegacyBlackWhiteListLoader(fileSystem, whiteListingUpdaterForCurrentUser, blackListingUpdaterForCurrentUser);
            // The provider gets both a status key and a setting key, while the updater only writes
            // the setting key.
            AntispamEnabledStateProvider antispamStateProvider = new AntispamEnabledStateProvider(_cosmosApi, "status.windows.email_scanning.spam_control.enabled", "windows.email_scanning.spam_control.enabled");
            AntispamEnabledStateUpdater antispamEnabledStateUpdater = new AntispamEnabledStateUpdater(elevatedCosmosApiFactory, _spApi, "windows.email_scanning.spam_control.enabled");

            EmailSenderListProvider whiteListedSenderProvider = new EmailSenderListProvider(_cosmosApi, _spApi, "windows.email_scanning.senders_whitelisted_by_admin", "sp.current_user.prop.nif2.email_scan.exclusions");
            EmailSenderListProvider blackListedSenderProvider = new EmailSenderListProvider(_cosmosApi, _spApi, "windows.email_scanning.senders_blacklisted_by_admin", "sp.current_user.prop.nif2.email_scan.blocked_senders");

            SenderListSettingsViewModel whiteListViewModel = new SenderListSettingsViewModel(whiteListedSenderProvider, whiteListingUpdaterForCurrentUser, errorReporter);
            SenderListSettingsViewModel blackListViewModel = new SenderListSettingsViewModel(blackListedSenderProvider, blackListingUpdaterForCurrentUser, errorReporter);

            DataContext = new MainWindowViewModel(antispamStateProvider, antispamEnabledStateUpdater, whiteListViewModel, blackListViewModel, errorReporter, _customizationReader);
        }

        /// <summary>
        /// The customization reader and both API clients are owned by this window, so they are
        /// disposed here before the base close handling.
        /// </summary>
        protected override void OnClosed(EventArgs e) {
            _customizationReader.Dispose();

            _spApi.Dispose();
            _cosmosApi.Dispose();

            base.OnClosed(e);
        }

        /// <summary>
        /// The icon is only replaced when the style constant is non-blank; otherwise the window
        /// keeps its default icon.
        /// </summary>
        private void LoadTitleBarIcon() {
            string titleBarIconPath = _customizationReader.GetStyleConstant("TITLE_BAR_ICON");
            if (!string.IsNullOrWhiteSpace(titleBarIconPath)) {
                Icon = BitmapFrame.Create(new Uri(titleBarIconPath));
            }
        }
    }
}

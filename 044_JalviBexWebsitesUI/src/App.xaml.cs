/*
 * Runs start-up checks and opens the settings stores before showing the main window. The order is:
 * require administrator rights, allow only one running instance, open a user-scoped and a
 * system-scoped CosmosApi, then build MainWindow over caching wrappers of both. A second instance
 * forwards its Allow value to the first and exits. Each failed step shuts down and returns before
 * later fields are set, so Dispose skips anything that was never created.
 */
using System;
using System.CodeDom.Compiler;
using System.Diagnostics;
using System.Reflection;
using System.Security.Principal;
using System.Windows;
using System.Windows.Markup;
using JalviBex.Api;
using JalviBex.Latebound;
using JalviBex.Tools;
using NLog;

namespace JalviBex.WebsitesUI
{
    public partial class App : IDisposable
    {
        /// <summary>
        /// MainWindow's hook uses the same identifier, so only copy-data messages tagged with it
        /// reach the running instance.
        /// </summary>
        public const uint BrileTroUserDataId = 0x66737773; // "fsws"

        /// <summary>
        /// This store is bound to the logged-in user's SID when one is found, otherwise to the
        /// current user; _systemCosmos always uses the system scope.
        /// </summary>
        private CosmosApi _userCosmos;
        private CosmosApi _systemCosmos;
        private ProgramOptions _programOptions;
        /// <summary>
        /// Kept in a field so it lives as long as the application; Dispose releases it.
        /// </summary>
        private SingleInstanceGuard _guard;

        private static readonly Logger _logger = LogManager.GetCurrentClassLogger();

        private MainWindow _mainWindow;

        /// <summary>
        /// The generated InitializeComponent hooks Application_Startup and loads app.xaml; its
        /// _contentLoaded flag makes the second call from Main return at once.
        /// </summary>
        public App()
        {
            InitializeComponent();

            _logger.Info("Started websites UI");
        }

        /// <summary>
        /// Application_Startup reads _programOptions.Allow, so this must run before the Startup
        /// event fires.
        /// </summary>
        public void Initialize(string[] args)
        {
            _programOptions = new ProgramOptions(args);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Each member is set to null after disposal, so a repeated Dispose does nothing further.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (_userCosmos != null)
            {
                _userCosmos.Dispose();
                _userCosmos = null;
            }

            if (_systemCosmos != null)
            {
                _systemCosmos.Dispose();
                _systemCosmos = null;
            }

            if (_guard != null)
            {
                _guard.Dispose();
                _guard = null;
            }

            if (_mainWindow != null)
            {
                _mainWindow.Dispose();
                _mainWindow = null;
            }
        }

        /// <summary>
        /// A non-administrator exits before the guard is even created; only after both checks pass
        /// are the stores and window built.
        /// </summary>
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            if (!GroupMembership.IsAdministrator())
            {
                // This uses bizarre WPF dance because UI Server does not have any real UI hierarchy backing it
                var locextWinTitle =
                    new LocalizationExtension("Error.NoAdminRights").ProvideValue(null);
                MessageBox.Show(locextWinTitle.ToString(),
                    Latebound.Resources.FindResource(null, "Product.Name") as string,
                    MessageBoxButton.OK, MessageBoxImage.Error);

                _logger.Error("Can't run application, administrator rights are required.");

                this.Shutdown();
                return;
            }

            _guard = new SingleInstanceGuard("16D26358152A4B42838C8D7A2CC3D7CD");

            // The Allow value is forwarded even when empty, and a missing one is sent as empty;
            // the receiving window ignores empty data.
            if (!_guard.IsFirstInstance)
            {
                // Pass activation to active instance.
                WindowMessages.SendCopyData(BrileTroUserDataId, _programOptions.Allow ?? string.Empty);
                _logger.Debug("An instance of this application is already running");
                this.Shutdown();
                return;
            }

            _logger.Debug("First instance created");

            CosmosScope userScope;
            string sid;
            // If no logged-in user's SID can be read, the store falls back to
            // CosmosScope.CurrentUser.
            if (User.TryGetLoggedInUserSid(out sid))
            {
                userScope = new CosmosScope(new SecurityIdentifier(sid));
            }
            else
            {
                userScope = CosmosScope.CurrentUser;
            }

            // The entry assembly's name keys both stores. Both catch blocks log a fatal error and
            // shut down; they differ only in the log message.
            try
            {
                var applicationName = Assembly.GetEntryAssembly().GetName().Name;
                _userCosmos = new CosmosApi(userScope, applicationName);
                _systemCosmos = new CosmosApi(CosmosScope.System, applicationName);
            }
            catch (CosmosException cex)
            {
                _logger.Fatal(cex, "Caught cosmos exception");
                Shutdown();
                return;
            }
            catch (Exception ex)
            {
                _logger.Fatal(ex, "Unexpected error");
                Shutdown();
                return;
            }

            // The system settings go first, matching the parameter order of MainWindow's
            // constructor.
            _mainWindow = new MainWindow(new CachingSettingsApi(_systemCosmos, true),
                new CachingSettingsApi(_userCosmos, true));

            _mainWindow.Show();
            _mainWindow.BringToForeground();
            // This uses the same non-empty check as OnActivationRequest, so both a first launch
            // and a forwarded request open the dialog only when a value was given.
            if (!string.IsNullOrEmpty(_programOptions.Allow)) _mainWindow.ShowAllowDialog(_programOptions.Allow);
        }
    }
}

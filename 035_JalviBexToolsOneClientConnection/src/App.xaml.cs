/*
 * Starts the WPF application. Only one instance may run: a later launch sends an activation
 * request to the running one and exits. The startup code connects to Cosmos settings when it can,
 * parses the command line, optionally merges localized resource dictionaries, and starts
 * installing helper services in the background. In silent mode it waits for that install, runs the
 * checks with no window and shuts down with their exit code. Otherwise it shows the main window,
 * passes it the install task, and cleans up when that window closes. Cosmos is released separately
 * in Dispose, which runs when EntryPoint's using block ends after Run returns.
 */
using JalviBex.Api;
using JalviBex.Latebound;
using JalviBex.Tools.OneClient.ConnectionChecker.View;
using NLog;
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;

namespace JalviBex.Tools.OneClient.ConnectionChecker
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public sealed partial class App : Application, IDisposable
    {
        private static readonly NLog.Logger _logger = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Static so the domain-level UnhandledException handler can reach it; it stays null until
        /// ApplicationStartup creates it, hence the null-conditional call there.
        /// </summary>
        private static IServiceManager _serviceManager;
        private ProgramOptions _programOptions;
        private SingleInstanceGuard _singleInstanceGuard;
        private CosmosApi _cosmos;
        private ISettings _settings;

        static App()
        {
            AppDomain.CurrentDomain.UnhandledException += UnhandledException;
            // The resolve handler only logs the failing assembly and its requester; returning null
            // leaves the load failing as it would without the handler.
            AppDomain.CurrentDomain.AssemblyResolve += CurrentDomain_AssemblyResolve;
        }
        private static string HelperService { get; } = "quavirio.exe";

        private static Assembly CurrentDomain_AssemblyResolve(object sender, ResolveEventArgs args)
        {
            _logger.Error($"Failed to load {args.Name}, requesting assembly {args.RequestingAssembly}");
            return null;
        }

        private static void UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            // Services are uninstalled before the fatal entry is logged, so a crash does not leave
            // them installed.
            _serviceManager?.UninstallServices();
            _logger.Fatal(e.ExceptionObject as Exception, "Unhandled exception dispatched to domain handler");
        }


        public App()
        {
            InitializeComponent();
        }
        private void ApplicationStartup(object sender, StartupEventArgs e)
        {
            _singleInstanceGuard = new SingleInstanceGuard("JalviBexConnectivityTool");

            // A second instance only forwards an activation request to the first one and exits; it
            // never touches services or settings.
            if (!_singleInstanceGuard.IsFirstInstance)
            {
                _logger.Debug("There is already another instance running. Send activation request.");
                _singleInstanceGuard.SendActivateRequest();
                Shutdown();

                return;
            }

            _singleInstanceGuard.Activated += OnAppActivated;

            var executingDirectory = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            var helperServicePath = Path.Combine(executingDirectory, HelperService);

            // Any failure to reach Cosmos leaves both fields null, so ProgramOptions and
            // MainWindow must cope with null settings.
            try
            {
                _cosmos = new CosmosApi(CosmosScope.System, "Connection Checker");
                _settings = new SettingsApi(_cosmos);
            }
            catch (Exception)
            {
                _logger.Warn("Cosmos is not availabe");
                _cosmos = null;
                _settings = null;
            }

            try
            {
                // ProgramOptions throws InvalidOperationException when silent-mode arguments are
                // incomplete; that ends the process with exit code 1.
                _programOptions = new ProgramOptions(e.Args, _settings);
            }
            catch (InvalidOperationException ex)
            {
                _logger.Error("Cannot parse program startup options. Details: " + ex.Message);
                Shutdown(ExitCode.InvalidInputArguments);

                return;
            }

            // Picks the first subfolder whose name matches the UI culture's full name or its
            // two-letter code, ignoring case. For example, under de-DE either "de-DE" or "de"
            // qualifies, and enumeration order decides if both exist. Each file under that folder
            // is merged as a resource dictionary, and a file that fails to load is logged and
            // skipped.
            if (!string.IsNullOrEmpty(_programOptions.Localization))
            {
                var path = Path.GetFullPath(_programOptions.Localization);
                var localizations = Directory.EnumerateDirectories(path).Select(Path.GetFileName);
                var currentLanguage = CultureInfo.CurrentUICulture;
                var targetLocalization = localizations.FirstOrDefault(x =>
                    x.Equals(currentLanguage.Name, StringComparison.OrdinalIgnoreCase) ||
                    x.Equals(currentLanguage.TwoLetterISOLanguageName, StringComparison.OrdinalIgnoreCase));

                if (targetLocalization != null)
                {
                    var localizationPath = Path.Combine(path, targetLocalization);

                    foreach (var file in Directory.EnumerateFiles(localizationPath, "*", SearchOption.AllDirectories))
                    {
                        try
                        {
                            _logger.Debug($"Loading resource '{file}'");
                            Resources.MergedDictionaries.Add(new ResourceDictionary { Source = new Uri(file) });
                        }
                        catch (Exception ex)
                        {
                            _logger.Warn(ex, "Failed to load resource");
                        }
                    }

                    // Standalone mode is switched on only when a matching localization folder was
                    // found.
                    JalviBex.Latebound.Resources.IsStandaloneMode = true;
                }
            }

            _serviceManager = ServiceManager.Create();
            // The install starts before the mode branch so both paths share the same task.
            Task serviceInstallTask = _serviceManager.InstallAndStartServicesAsync(helperServicePath);

            if (_programOptions.SilentMode)
            {
                //based on the nlog documentation remove sync context to get all log output (when dll's are loaded)
                SynchronizationContext.SetSynchronizationContext(null);
                // Blocks until the install task ends, so the silent checks run only after services
                // are installed or their install has failed.
                serviceInstallTask.Wait();

                var silentMode = new SilentMode(_programOptions.Product, _programOptions.Environment, _programOptions.Report, _programOptions.Proxies, _settings);
                var exitCode = silentMode.Run();
                
                // The exit code is set before CleanUp runs, because CleanUp can block while
                // services are uninstalled.
                Current.Shutdown(exitCode);
                CleanUp();
                return;
            }
            else
            {
                MainWindow = new MainWindow(_settings, serviceInstallTask);
                MainWindow.Show();
                MainWindow.Activate();
                // In window mode, cleanup is tied to the main window closing rather than to
                // application exit.
                MainWindow.Closed += (s, evt) =>
                {
                    CleanUp();
                };
            }
        }

        private void OnAppActivated(object sender, EventArgs e)
        {
            _logger.Debug("Activation requested");
            MainWindow?.Activate();
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Uninstalls services, which first waits for any pending install, then detaches and
        /// releases the single-instance guard. It is reached only after _serviceManager has been
        /// created.
        /// </summary>
        void CleanUp()
        {
            _serviceManager.UninstallServices();
            if (_singleInstanceGuard != null)
            {
                _singleInstanceGuard.Activated -= OnAppActivated;
                _singleInstanceGuard.Dispose();
                _singleInstanceGuard = null;
            }
        }

        /// <summary>
        /// Only Cosmos is released here; services and the guard are handled by CleanUp.
        /// </summary>
        void Dispose(bool disposing)
        {
            if (!disposing)
            {
                return;
            }

            if (_cosmos != null)
            {
                _cosmos.Dispose();
                _cosmos = null;
            }
        }
    }
}

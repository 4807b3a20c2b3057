/*
 * Chooses what the process does from its command line. Install and uninstall runs register or
 * remove the context menu and the package and return 0 on success or 1 on failure, while any other
 * run starts the scan UI. Crash dumps and a logging scope named from "ui" plus the entry
 * assembly's name wrap the whole run. Context menu registration is put in registry-only mode
 * whenever package registration is supported.
 */
using System;
using JalviBex.ScanWizard.View;
using JalviBex.Tools;
using JalviBex.Logging;
using System.Linq;
using NLog;
using System.Reflection;
using System.IO;

namespace JalviBex.ScanWizard
{
    internal static class EntryPoint
    {
        public enum LaunchReason
        {
            Scan,
            Install,
            Uninstall
        }

        // The main function cannot be async because GUI launching scenario requires the
        // entire main function to run in STAThread, which requires running the main
        // function in that thread and not in other thread, async tasks don't satisfy such requirement.
        // https://msdn.microsoft.com/en-us/library/system.stathreadattribute(v=vs.110).aspx
        [STAThread]
        public static int Main(string[] args)
        {
            string mod = Path.Combine("ui", Assembly.GetEntryAssembly().GetName().Name);
            // Enable crash dumps
            using (CrashDump.EnableCrashDumps())
            {
                // Initial logging.
                using (LoggingScope scope = new LoggingScope(mod))
                {
                    var reason = GetReason(args);
                    var log = LogManager.GetCurrentClassLogger();
                    log.Debug($"Current launch reason: {reason}");
                    switch (reason)
                    {
                        // The context menu is registered first, then the package. A context menu
                        // failure returns 1 before the package is touched.
                        case LaunchReason.Install:
                            var packageIsSupported = PackageRegistration.IsSupported();
                            if (!ContextMenuRegistration.Register(packageIsSupported))
                            {
                                log.Error("Failed to register context menu.");
                                return 1;
                            }

                            if (packageIsSupported)
                                return PackageRegistration.Register() ? 0 : 1;

                            log.Info("Package registration isn't supported, will be skipped.");
                            return 0;
                        // Removal runs in the opposite order: the package first, then the context
                        // menu. A package failure is only logged, so the context menu is still
                        // removed, but it makes the final exit code 1.
                        case LaunchReason.Uninstall:
                            var packageIsRegistered = PackageRegistration.IsSupported();
                            var packageUninstall = true;
                            if (packageIsRegistered)
                                packageUninstall = PackageRegistration.Unregister();
                            if (!packageUninstall)
                                log.Error("Failed to uninstall package.");

                            if (!ContextMenuRegistration.Unregister(packageIsRegistered))
                            {
                                log.Error("Failed to unregister context menu.");
                                return 1;
                            }

                            return packageUninstall ? 0 : 1;
                        // The scan API is set up before the arguments are parsed. If
                        // InitializeScanningParameters rejects them, the window is never built and
                        // the run falls through to return 0.
                        default:
                            using (var app = new App())
                            {
                                app.InitializeScanApi();
                                if (app.InitializeScanningParameters(args))
                                {
                                    app.InitializeComponent();
                                    return app.Run();
                                }
                            }
                            break;
                    }
                }
            }

            return 0;
        }

        /// <summary>
        /// The checks are case-insensitive prefix matches, and install is checked first. --install
        /// wins when both flags appear, --UNINSTALL gives Uninstall, and null, empty or
        /// unrecognised arguments mean Scan.
        /// </summary>
        private static LaunchReason GetReason(string[] args)
        {
            if (args == null || args.Length == 0)
                return LaunchReason.Scan;
            if (args.Where(arg => arg.StartsWith("--install", StringComparison.OrdinalIgnoreCase)).Any())
                return LaunchReason.Install;
            if (args.Where(arg => arg.StartsWith("--uninstall", StringComparison.OrdinalIgnoreCase)).Any())
                return LaunchReason.Uninstall;
            return LaunchReason.Scan;
        }
    }
}

/*
 * Registers and removes an MSIX package whose binaries stay in the running assembly's folder.
 * Registration stages "quanerel.msix" from that folder with the folder as its external location,
 * then provisions each matching package for all users. Both public entry points require
 * administrator membership, block on an async worker, and return false on failure instead of
 * throwing. FindPackages identifies packages by publisher or name prefix. Removal deprovisions
 * each match and then removes it for all users. IsSupported returns false.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Windows.ApplicationModel;
using Windows.Management.Deployment;
using JalviBex.Tools;
using NLog;

namespace JalviBex.ScanWizard
{
    internal static class PackageRegistration
    {
        private const string _publisher = @"CN=JalviBex Corporation";
        private const string _packageName = "quanerel";

        private static readonly Logger _logger = LogManager.GetCurrentClassLogger();

        public static bool IsSupported()
        {
            return false;
        }

        public static bool Register()
        {
            // This check runs before any deployment work, so a caller without admin rights gets
            // false and an error log.
            if (!GroupMembership.IsAdministrator())
            {
                _logger.Error("Not enough permissions for registration, please launch within administrative account.");
                return false;
            }

            // The package file must sit in the same directory as the executing assembly, and that
            // directory is also the external location the package points at.
            var currentFilePath = Assembly.GetExecutingAssembly().Location;
            string externalLocation = Path.GetDirectoryName(currentFilePath);
            string packagePath = Path.Combine(externalLocation, "quanerel.msix");

            // Task.Run starts the worker on a pool thread without the caller's synchronization
            // context, so blocking on Result does not wait for a continuation queued to the
            // calling thread. The worker catches its own exceptions, so Result yields a bool.
            return Task.Run(async () => await RegisterPackage(externalLocation, packagePath).ConfigureAwait(false)).Result;
        }

        public static bool Unregister()
        {
            if (!GroupMembership.IsAdministrator())
            {
                _logger.Error("Not enough permissions for unregistration, please launch within administrative account.");
                return false;
            }

            return Task.Run(async () => await UnregisterPackage().ConfigureAwait(false)).Result;
        }

        private static bool IsWindows11OrGreater()
        {
            int majorVersion = Environment.OSVersion.Version.Major;
            int buildVersion = Environment.OSVersion.Version.Build;
            // Example: version 10.0.22621 gives true and 10.0.19045 gives false, while any major
            // version above 10 gives true regardless of build.
            return (majorVersion > 10) || ((majorVersion == 10) && (buildVersion >= 22000));
        }

        private static async Task<bool> RegisterPackage(string externalLocation, string packagePath)
        {
            try
            {
                var externalLocationUri = new Uri(externalLocation);
                var packageUri = new Uri(packagePath);
                _logger.Info($"Binaries location: '{externalLocation}' [uri: {externalLocationUri}]");
                _logger.Info($"Package msix location: '{packagePath}' [uri: {packageUri}]");

                var pm = new PackageManager();
                var options = new StagePackageOptions
                {
                    ExternalLocationUri = externalLocationUri
                };

                _logger.Info("Installing package " + packagePath);
                // A non-null ExtendedErrorCode marks a failed deployment, and the same test is
                // used for provisioning below.
                DeploymentResult result = await pm.StagePackageByUriAsync(packageUri, options);
                if (result.ExtendedErrorCode != null)
                {
                    _logger.Error(result.ExtendedErrorCode, $"Package installation has failed: {result.ErrorText} [id: {result.ActivityId}]");
                    return false;
                }

                // After staging, the package is looked up again. If no match is found, the result
                // is false even though staging reported no error.
                var packages = FindPackages();
                if (!packages.Any())
                {
                    _logger.Error("Installation has finished, but the package doesn't exist in system.");
                    return false;
                }

                foreach (Package package in packages)
                {
                    _logger.Info("Adding package " + package.Id.FullName + " for all users...");
                    // Provisioning is done by family name. The first failure returns false at
                    // once, and packages provisioned earlier stay provisioned.
                    result = await pm.ProvisionPackageForAllUsersAsync(package.Id.FamilyName);
                    if (result.ExtendedErrorCode != null)
                    {
                        _logger.Error(result.ExtendedErrorCode, $"Package registration for all users has failed: {result.ErrorText} [id: {result.ActivityId}]");
                        return false;
                    }
                }

                _logger.Info("Registration has finished successfully.");
                return true;
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "Error occured during registration.");
                return false;
            }
        }

        private static async Task<bool> UnregisterPackage()
        {
            try
            {
                // Having nothing to remove counts as success.
                var packages = FindPackages();
                if (!packages.Any())
                {
                    _logger.Info("No packages installed, skip.");
                    return true;
                }

                var pm = new PackageManager();
                foreach (Package package in packages)
                {
                    _logger.Info("Unregistering package " + package.Id.FullName + "...");
                    // The deployment results of these two calls are not inspected. Only a thrown
                    // exception makes the method return false.
                    await pm.DeprovisionPackageForAllUsersAsync(package.Id.FamilyName);

                    _logger.Info("Removing package " + package.Id.FullName + "...");
                    await pm.RemovePackageAsync(package.Id.FullName, RemovalOptions.RemoveForAllUsers);
                }

                return true;
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "Error occured during unregistration.");
                return false;
            }
        }

        /// <summary>
        /// The query is lazy, so every enumeration, such as Any() followed by foreach, calls
        /// PackageManager.FindPackages again.
        /// </summary>
        private static System.Collections.Generic.IEnumerable<Package> FindPackages()
        {
            var pm = new PackageManager();
            // A package matches if its publisher contains the constant, or if its full name starts
            // with the package name in any case. For example, a name starting with "Quanerel_"
            // matches whoever publishes it.
            return pm.FindPackages().Where(package =>
                package.Id.Publisher.Contains(_publisher) ||
                package.Id.FullName.StartsWith(_packageName, StringComparison.InvariantCultureIgnoreCase)
            );
        }
    }
}

/*
 * Registers or unregisters the shell context menu component by running RegSvr32 silently against a
 * DLL under the product's install path. Both public methods go through one helper. It reads the
 * install path from the registry, picks the 32- or 64-bit DLL by the operating system and waits
 * for RegSvr32 to finish. The registryOnly flag reaches RegSvr32 only as an empty REGISTRY_ONLY
 * environment variable.
 */
using System;
using System.IO;
using JalviBex.OneClient;
using NLog;
using JalviBex.ScanWizard.Helpers;

namespace JalviBex.ScanWizard
{
    static class ContextMenuRegistration
    {
        public static bool Register(bool registryOnly = false)
        {
            return RunRegisterServer(false, registryOnly);
        }

        public static bool Unregister(bool registryOnly = false)
        {
            return RunRegisterServer(true, registryOnly);
        }

        /// <summary>
        /// Returns true only when RegSvr32 exits with code 0 within 30 seconds. A missing install
        /// path, a missing DLL, a timeout or any exception is logged and gives false.
        /// </summary>
        private static bool RunRegisterServer(bool uninstall = false, bool registryOnly = false)
        {
            var log = Logger;
            try
            {
                var productPath = RegistryEx.ReadString(Resolvers.RootRegistry + @"\OneClient", "InstallPath");
                if (string.IsNullOrEmpty(productPath))
                {
                    log.Error("Absence of product installation path in registry.");
                    return false;
                }

                var componentSuffix = Environment.Is64BitOperatingSystem ? "64.dll" : "32.dll";
                var componentPath = Path.Combine(productPath,Path.Combine("ui", $"quanerelcontextmenu_{componentSuffix}"));
                if (!File.Exists(componentPath))
                {
                    log.Error("Context menu component wasn't found on disk.");
                    return false;
                }

                var arguments = new System.Text.StringBuilder("/s");
                if (uninstall)
                    arguments.Append(" /u");
                arguments.Append(" \"" + componentPath + "\"");

                // UseShellExecute must be false for the EnvironmentVariables set below to be
                // passed to the child process.
                var psi = new System.Diagnostics.ProcessStartInfo { UseShellExecute = false };

                if (registryOnly)
                {
                    log.Info("'Registry only' mode.");
                    psi.EnvironmentVariables["REGISTRY_ONLY"] = "";
                }

                psi.FileName = "RegSvr32.exe";
                psi.Arguments = arguments.ToString();

                using (var p = System.Diagnostics.Process.Start(psi))
                {
                    var exited = p.WaitForExit(30000);
                    if (!exited)
                    {
                        log.Error("The operation did not complete in a certain time frame.");
                        return false;
                    }

                    log.Info($"RegSvr32 has finished with the following exit code: {p.ExitCode}");
                    return p.ExitCode == 0;
                }
            }
            catch (Exception ex)
            {
                log.Error(ex);
                return false;
            }
        }

        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();
    }
}

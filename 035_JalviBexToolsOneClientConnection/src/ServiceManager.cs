/*
 * Installs and uninstalls the helper services around the app's lifetime, but only when the process
 * runs as administrator. Otherwise Create returns a Dummy, whose install task is already complete
 * and whose uninstall does nothing. The install runs once on a thread-pool task that reinstalls
 * the services, and later calls get that same task; errors are logged and never fault it.
 * Uninstall waits for that task before removing the services, and does nothing if no install was
 * started or uninstall already ran.
 */
using System;
using System.Threading.Tasks;
using NLog;
using JalviBex.Tools.OneClient.ConnectionChecker.HelperAgent;

namespace JalviBex.Tools.OneClient.ConnectionChecker
{
    class ServiceManager : IServiceManager
    {
        private class Dummy : IServiceManager
        {
            public Task InstallAndStartServicesAsync(string executablePath) => Task.CompletedTask;
            public void UninstallServices()
            {
            }
        }

        private static readonly NLog.Logger _logger = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Null until the first install request; uninstall resets it to null, which makes a second
        /// uninstall a no-op.
        /// </summary>
        private Task _installAndStartServicesTask = null;

        private ServiceManager()
        {
        }

        public static IServiceManager Create()
        {
            if (Tools.GroupMembership.IsAdministrator())
            {
                return new ServiceManager();
            }
            else
            {
                return new Dummy();
            }
        }

        public Task InstallAndStartServicesAsync(string executablePath)
        {
            if (_installAndStartServicesTask == null)
            {
                // Every exception is caught inside the task, so callers that Wait on it do not see
                // install failures as exceptions.
                _installAndStartServicesTask = Task.Run(() =>
                {
                    try
                    {
                        var startTime = DateTime.Now;
                        JalviBex.Tools.OneClient.ConnectionChecker.HelperAgent.ServiceManager.InstallServices(executablePath, reinstall: true);
                        _logger.Info($"Services installed/started in {(DateTime.Now - startTime).TotalSeconds} seconds");
                    }
                    catch (AggregateException ex)
                    {
                        _logger.Error("Cannot install or start services: " + ex.GetAggregateMessage());
                    }
                    catch (Exception ex)
                    {
                        _logger.Error("Cannot install or start services: " + ex.Message);
                    }
                });
            }

            return _installAndStartServicesTask;
        }

        public void UninstallServices()
        {
            if (_installAndStartServicesTask != null)
            {
                // Waiting here keeps uninstall from overlapping an install that is still running.
                _installAndStartServicesTask.Wait();
                // Cleared before uninstalling, so a later call, such as from the crash handler
                // after CleanUp, skips the work.
                _installAndStartServicesTask = null;

                try
                {
                    var startTime = DateTime.Now;
                    JalviBex.Tools.OneClient.ConnectionChecker.HelperAgent.ServiceManager.UninstallServices();
                    _logger.Info($"Services stopped/uninstalled in {(DateTime.Now - startTime).TotalSeconds} seconds");
                }
                catch (AggregateException ex)
                {
                    _logger.Warn("Cannot uninstall services: " + ex.GetAggregateMessage());
                }
                catch (Exception ex)
                {
                    _logger.Warn("Cannot uninstall services: " + ex.Message);
                }
            }
        }
    }
}

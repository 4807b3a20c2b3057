/*
 * Installs and starts services from an executable path, and uninstalls them.
 */
using System.Threading.Tasks;

namespace JalviBex.Tools.OneClient.ConnectionChecker
{
    interface IServiceManager
    {
        Task InstallAndStartServicesAsync(string executablePath);
        void UninstallServices();
    }
}

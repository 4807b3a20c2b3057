/*
 * Runs the connectivity checker named by the ConnectionChecker value in the 32-bit registry view
 * with elevation through ProcessRunner, and is enabled only while that file exists.
 */
using System.IO;
using JalviBex.OneClient;
using Microsoft.Win32;

namespace JalviBex.Wpf.Commands
{
    public class StartConnectivityToolCommand : RelayCommand
    {
        /// <summary>
        /// Re-read from the registry on every access, so CanExecute and the launch may see
        /// different values.
        /// </summary>
        private static string ConnectivityToolPath =>
            RegistryHelper.GetRegistryValue(Resolvers.RootRegistry + @"\OneClient\ui", "ConnectionChecker",
                RegistryView.Registry32);

        private static bool CanExecuteConnectivityTool(object parameters)
        {
            return File.Exists(ConnectivityToolPath);
        }

        private static void StartConnectivityTool(object parameters)
        {
            ProcessRunner.Run(ConnectivityToolPath, "", true);
        }

        public StartConnectivityToolCommand()
            : base(StartConnectivityTool, CanExecuteConnectivityTool)
        {
        }
    }
}

/*
 * Reads the OpenCommand string under the OneClient key in the 32-bit HKLM registry view, yielding
 * null when the key or value is absent or not a string.
 */
using JalviBex.OneClient;
using Microsoft.Win32;
using NLog;

namespace JalviBex.Wpf.Commands
{
    internal static class FsUi
    {
        public static string Executable
        {
            get
            {
                using var rootKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32);
                var clientKey = rootKey?.OpenSubKey(Resolvers.RootRegistry + @"\OneClient");
                return clientKey?.GetValue("OpenCommand") as string;
            }
        }
    }
}

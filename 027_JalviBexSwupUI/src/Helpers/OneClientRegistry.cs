/*
 * Reads string values from the 32-bit view of HKEY_LOCAL_MACHINE under
 * SOFTWARE\JalviBex\OneClient: the install path from that key itself and the command path from its
 * ui subkey, both through one generic reader.
 */
using System.ComponentModel;
using System.Runtime.InteropServices;
using Microsoft.Win32;

namespace JalviBex.SwupUI.Helpers
{
    static class OneClientRegistry
    {
        public static string GetInstallationPath()
        {
            return ReadValue<string>("InstallPath");
        }

        public static string GetSwupUiCommandPath()
        {
            return ReadValue<string>("SwupUi", "ui");
        }

        static T ReadValue<T>(string valueName, string subpath = "")
        {
            string path = System.IO.Path.Combine(@"SOFTWARE\JalviBex\OneClient", subpath);
            using (var baseKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32))
            {
                using (var key = baseKey.OpenSubKey(path))
                {
                    // A missing key throws, whereas a missing value comes back as null from
                    // GetValue.
                    if (key == null)
                        throw new Win32Exception(Marshal.GetLastWin32Error());
                    return (T)key.GetValue(valueName);
                }
            }
        }
    }
}

using Microsoft.Win32;

namespace JalviBex.ScanWizard.Helpers
{
    /// <summary>
    /// Reads product values from the 32-bit view of HKLM, where the product root key lives.
    /// </summary>
    public static class RegistryEx
    {
        /// <summary>
        /// Returns null when the key or the value is missing.
        /// </summary>
        public static string ReadString(string keyPath, string valueName)
        {
            using (var hklm = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32))
            using (var key = hklm.OpenSubKey(keyPath))
            {
                return key?.GetValue(valueName) as string;
            }
        }
    }
}

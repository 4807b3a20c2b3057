/*
 * Guesses whether the machine is virtual by reading SystemProductName from the 64-bit registry
 * view of HKLM and checking for "VIRTUAL" in any case. Any failure is logged and treated as not
 * virtual.
 */
using Microsoft.Win32;
using NLog;
using System;
using System.Globalization;

namespace JalviBex.Tools
{
    public static class Machine
    {
        /// <summary>
        /// This is global logger for the Machine class.
        /// </summary>
        private static Logger _logger = LogManager.GetCurrentClassLogger();

        public static bool           IsVirtualMachine()
        {
            try
            {
                // The Registry64 view reads the native key even from a 32-bit process on 64-bit
                // Windows.
                using (RegistryKey hklm = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64))
                {
                    using (RegistryKey system = hklm.OpenSubKey(@"SYSTEM\CurrentControlSet\Control\SystemInformation"))
                    {
                        // A missing key or a non-string value falls through to false.
                        if (system?.GetValue("SystemProductName") is string productName)
                        {
                            return productName?.ToUpper(CultureInfo.InvariantCulture).Contains("VIRTUAL") ?? false;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.Error(ex);
                // If we cannot figure out that machine is virtual, it's not.
            }

            return false;
        }
    }
}

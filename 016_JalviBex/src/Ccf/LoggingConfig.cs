/*
 * Builds one component's logging settings by layering registry values over built-in defaults. The
 * layers run in a fixed order: the company key under LocalMachine, then the product root under
 * LocalMachine, then the product root under CurrentUser unless the process runs as SYSTEM. Each
 * later layer overrides only the values it defines. Within each root, the component name is walked
 * as nested subkeys, so deeper keys win. Registry errors are swallowed, which leaves the earlier
 * values in place, and the final state yields the log file path and its size limit in bytes.
 */
using System;
using System.IO;
using System.Security.Principal;
using Microsoft.Win32;
using JalviBex.OneClient;
using JalviBex.Tools;
using static JalviBex.OneClient.Resolvers;

namespace JalviBex.Ccf
{
    public sealed class LoggingConfig
    {
        const string RootPathName = "RootPath";
        const string LogLevelName = "LogLevel";
        const string LogRotateCountName = "LogRotateCount";
        const string LogMaxSizeName = "LogMaxSizeKB";
        const string DebugOutputName = "DebugOutputLogging";

        /// <summary>
        /// Appends "CCF\Logging" to Resolvers.RootRegistry and adds a backslash only if one is
        /// missing, so "A\B" and "A\B\" both give "A\B\CCF\Logging".
        /// </summary>
        static string RootRegistryPath
        {
            get
            {
                var root = OneClient.Resolvers.RootRegistry;
                root = root.EndsWith("\\", StringComparison.InvariantCulture) ? root : $"{root}\\";
                return $@"{root}CCF\Logging";
            }
        }

        /// <summary>
        /// Same construction on Resolvers.CompanyRegistry; this path is only ever opened under
        /// LocalMachine.
        /// </summary>
        static string GlobalRegistryPath
        {
            get
            {
                var root = OneClient.Resolvers.CompanyRegistry;
                root = root.EndsWith("\\", StringComparison.InvariantCulture) ? root : $"{root}\\";
                return $@"{root}CCF\Logging";
            }
        }

        public string Component { get; private set; }

        /// <summary>
        /// Defaults to a "Log" folder under the system or user data root, chosen by
        /// GetLoggingBasePath; any registry layer with a RootPath value replaces it.
        /// </summary>
        public string RootPath { get; private set; } = System.IO.Path.Combine(GetLoggingBasePath(), "Log");

        /// <summary>
        /// A component with a separator becomes a subfolder, e.g. RootPath "R" and Component
        /// "DummyApp\ExampleComponent" give "R\DummyApp\ExampleComponent.log".
        /// </summary>
        public string Path => System.IO.Path.Combine(RootPath, $"{Component}.log");

        public DebugLevel Level { get; private set; } = DebugLevel.Info;

        public uint RotateCount { get; private set; } = 2;

        /// <summary>
        /// Kept in kilobytes as read from LogMaxSizeKB; the default is 100.
        /// </summary>
        private uint _maxSize = 100;

        /// <summary>
        /// Converts to bytes for NLog, e.g. 100 KB becomes 102400.
        /// </summary>
        public uint MaxSize => _maxSize * 1024;

        /// <summary>
        /// Becomes true when DebugOutputLogging is nonzero, which makes Configurator add a debugger
        /// target.
        /// </summary>
        public bool DebugOutput { get; private set; }

        /// <summary>
        /// Reads a CCF config for the given component from the registry
        /// </summary>
        /// <param name="component">product and subcomponent name as in "DummyApp\ExampleComponent"</param>
        public LoggingConfig(string component)
        {
            Component = component;

            // Order matters because each read overwrites the last, so system values beat global
            // ones and component subkeys beat their root key.
            ReadGlobalConfig();
            ReadGlobalComponentConfig(component);
            ReadSystemConfig();
            ReadSystemComponentConfig(component);

            // The user hive is skipped for the SYSTEM account; for anyone else, it has the final
            // say.
            using (var windowsIdentity = WindowsIdentity.GetCurrent())
            {
                if (!windowsIdentity.IsSystem)
                {
                    ReadUserConfig();
                    ReadUserComponentConfig(component);
                }
            }
        }

        public override string ToString()
        {
            return $"Level: {Level}, MaxSize: {MaxSize}, RotateCount: {RotateCount}";
        }

        private void ReadConfig(RegistryKey key)
        {
            // Each lookup falls back to the current value, so an absent value keeps whatever an
            // earlier layer set. The casts expect DWORD values; another type throws, and the
            // caller's catch abandons the rest of that layer. Levels outside 0–6 pass here and are
            // rejected later by Configurator.ToLogLevel.
            Level = (DebugLevel)key.GetValue(LogLevelName, (int)Level);
            RotateCount = (uint)(int)key.GetValue(LogRotateCountName, (int)RotateCount);
            _maxSize = (uint)(int)key.GetValue(LogMaxSizeName, (int)_maxSize);
            DebugOutput = ((int)key.GetValue(DebugOutputName, DebugOutput ? 1 : 0))!=0;
        }

        /// <summary>
        /// Splits on either slash and descends one subkey per segment. For example,
        /// "DummyApp/ExampleComponent" applies ...\DummyApp, then ...\DummyApp\ExampleComponent. It
        /// stops at the first missing segment. RootPath is not read at this level.
        /// </summary>
        private void ReadComponentConfig(RegistryKey key, string component)
        {
            var names = component.Split(new[] { '\\', '/' });
            foreach (var name in names)
            {
                key = key.OpenSubKey(name, false);
                if (null == key)
                    return;

                ReadConfig(key);
            }
        }

        private void ReadGlobalConfig()
        {
            try
            {
                using (var key = GetGlobalRegistryKey())
                {
                    if (null == key)
                        return;

                    // A non-string RootPath throws before ReadConfig runs, so this layer's other
                    // values are skipped too.
                    RootPath = (string)key.GetValue(RootPathName, RootPath);
                    ReadConfig(key);
                }
            }
            catch
            {
                // Ignore executed with lack of privileges errors
            }
        }

        private void ReadGlobalComponentConfig(string component)
        {
            try
            {
                using (var key = GetGlobalRegistryKey())
                {
                    if (null == key) return;
                    ReadComponentConfig(key, component);
                }
            }
            catch
            {
                // Ignore executed with lack of privileges errors
            }
        }

        private void ReadSystemConfig()
        {
            try
            {
                using (var key = GetBaseRegistryKey(false))
                {
                    if (null == key)
                        return;

                    // The machine-wide product root can also relocate the log folder.
                    RootPath = (string)key.GetValue(RootPathName, RootPath);
                    ReadConfig(key);
                }
            }
            catch
            {
                // Ignore executed with lack of privileges errors
            }
        }

        private void ReadSystemComponentConfig(string component)
        {
            try
            {
                using (var key = GetBaseRegistryKey(false))
                {
                    if (null == key) return;
                    ReadComponentConfig(key, component);
                }
            }
            catch
            {
                // Ignore executed with lack of privileges errors
            }
        }

        private void ReadUserConfig()
        {
            try
            {
                using (var key = GetBaseRegistryKey(true))
                {
                    if (null == key)
                        return;

                    // The user's RootPath is applied last among the root keys, so it decides the
                    // folder for non-SYSTEM processes.
                    RootPath = (string)key.GetValue(RootPathName, RootPath);
                    ReadConfig(key);
                }
            }
            catch
            {
                // Ignore executed with lack of privileges errors
            }
        }

        private void ReadUserComponentConfig(string component)
        {
            try
            {
                using (var key = GetBaseRegistryKey(true))
                {
                    if (null == key) return;
                    ReadComponentConfig(key, component);
                }
            }
            catch
            {
                // Ignore executed with lack of privileges errors
            }
        }

        /// <summary>
        /// Uses the 32-bit registry view, so 32-bit and 64-bit processes resolve the same key. It
        /// returns null when the key is absent, and the caller disposes the result.
        /// </summary>
        private static RegistryKey GetGlobalRegistryKey()
        {
            using (var globalOpened = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32))
                return globalOpened.OpenSubKey(GlobalRegistryPath);
        }

        /// <summary>
        /// The flag selects CurrentUser over LocalMachine; the subpath and 32-bit view are the same
        /// in both cases.
        /// </summary>
        private static RegistryKey GetBaseRegistryKey(bool currentUser)
        {
            using (var opened = RegistryKey.OpenBaseKey(currentUser ? RegistryHive.CurrentUser : RegistryHive.LocalMachine, RegistryView.Registry32))
                return opened.OpenSubKey(RootRegistryPath);
        }

        private static string GetLoggingBasePath()
        {
            // Administrators log under RootSystemDataPath, everyone else under RootUserDataPath.
            return GroupMembership.IsAdministrator() ? RootSystemDataPath : RootUserDataPath;
        }
    }
}

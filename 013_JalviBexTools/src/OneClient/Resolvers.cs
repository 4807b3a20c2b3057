using System;
using System.IO;

namespace JalviBex.OneClient
{
    /// <summary>
    /// Resolves the product namespace of this process and the registry roots and data folders
    /// that every part reads below it. The namespace travels on the command line as
    /// <c>--namespace=&lt;ns&gt;</c>; without it the process runs in the "default" namespace.
    /// </summary>
    public static class Resolvers
    {
        private const string DefaultNamespace = "default";
        private const string NamespaceArgument = "--namespace=";

        /// <summary>
        /// The namespace of this process; never empty.
        /// </summary>
        public static string CurrentNamespace { get; } = ParseNamespace(Environment.GetCommandLineArgs());

        /// <summary>
        /// Company registry root below HKLM (HKCU for logging), without a trailing backslash.
        /// </summary>
        public static string CompanyRegistry { get; } = @"SOFTWARE\JalviBex";

        /// <summary>
        /// Registry root of the current namespace, without a trailing backslash.
        /// </summary>
        public static string RootRegistry { get; } = CompanyRegistry + @"\NS\" + CurrentNamespace;

        /// <summary>
        /// Per-machine data folder of the current namespace.
        /// </summary>
        public static string RootSystemDataPath { get; } = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "JalviBex", "NS", CurrentNamespace);

        /// <summary>
        /// Per-user data folder of the current namespace.
        /// </summary>
        public static string RootUserDataPath { get; } = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "JalviBex", "NS", CurrentNamespace);

        /// <summary>
        /// Folder of the on-demand scanning reports.
        /// </summary>
        public static string OnDemandScanningReportsPath { get; } = Path.Combine(RootSystemDataPath, "Reports", "OnDemand");

        /// <summary>
        /// Folder of the scheduled scanning reports.
        /// </summary>
        public static string ScheduledScanningReportsPath { get; } = Path.Combine(RootSystemDataPath, "Reports", "Scheduled");

        /// <summary>
        /// Returns the value of the first <c>--namespace=</c> argument, or "default" when there is
        /// none or its value is empty.
        /// </summary>
        internal static string ParseNamespace(string[] args)
        {
            if (args != null)
            {
                foreach (var arg in args)
                {
                    if (arg != null && arg.StartsWith(NamespaceArgument, StringComparison.OrdinalIgnoreCase))
                    {
                        var ns = arg.Substring(NamespaceArgument.Length);
                        return string.IsNullOrEmpty(ns) ? DefaultNamespace : ns;
                    }
                }
            }

            return DefaultNamespace;
        }
    }
}

using System;

namespace JalviBex.UI.AppFileControl
{
    /// <summary>
    /// Reads the command line: "/SelectedTab=&lt;name&gt;" picks the tab the window opens on.
    /// </summary>
    internal static class ProgramOptions
    {
        private const string SelectedTabOption = "/SelectedTab=";

        // Tab order of the main window.
        private static readonly string[] TabNames = { "Quarantine", "BlockedApps", "Exclusions", "Protected" };

        /// <summary>
        /// The arguments include the program path. The first /SelectedTab option counts; a missing
        /// option or an unknown name selects the first tab.
        /// </summary>
        public static int GetSelectedTabIndex(string[] commandLineArgs)
        {
            foreach (var argument in commandLineArgs ?? Array.Empty<string>())
            {
                if (argument == null || !argument.StartsWith(SelectedTabOption, StringComparison.OrdinalIgnoreCase))
                {
                    continue;
                }

                var tabName = argument.Substring(SelectedTabOption.Length);
                var index = Array.FindIndex(TabNames, name => name.Equals(tabName, StringComparison.OrdinalIgnoreCase));
                return index < 0 ? 0 : index;
            }
            return 0;
        }
    }
}

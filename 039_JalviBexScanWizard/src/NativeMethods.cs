using System.Runtime.InteropServices;
using System.Text;

namespace JalviBex.ScanWizard {
    /// <summary>
    /// An internal class that contains functions from external dlls.
    /// </summary>
    internal class NativeMethods {
        /// <summary>
        /// Binds the Unicode entry point explicitly and loads the DLL only from System32.
        /// </summary>
        [DllImport("shlwapi.dll", EntryPoint = "PathCompactPathExW", CharSet = CharSet.Unicode)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        public static extern bool PathCompactPathExW([Out] StringBuilder pszOut, string szPath, int cchMax, int dwFlags);
    }
}

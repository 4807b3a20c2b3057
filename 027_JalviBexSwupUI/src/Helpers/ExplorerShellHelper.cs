/*
 * Opens a file through the shell "open" verb, splitting the path into the file name and its
 * directory, which becomes the working directory.
 */
using System.IO;
using JalviBex.Tools;

namespace JalviBex.SwupUI.Helpers
{
    internal static class ExplorerShellHelper
    {
        public static void Open(this string filePath)
        {
            var fileName = Path.GetFileName(filePath);
            var currentDirectory = Path.GetDirectoryName(filePath);
            var isSuccessful = ExplorerShell.LaunchExecutable(
                fileName,
                null,
                currentDirectory,
                "open",
                1);

            // A false result from the launcher becomes an InvalidOperationException, so callers
            // must expect this method to throw.
            if (!isSuccessful)
            {
                throw new System.InvalidOperationException($"{nameof(ExplorerShell)}.{nameof(ExplorerShell.LaunchExecutable)} failed");
            }
        }
    }
}

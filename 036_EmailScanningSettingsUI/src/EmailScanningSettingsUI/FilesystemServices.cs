/*
 * Passes file-existence checks, renames and line reads straight to System.IO.File, so callers such
 * as LegacyBlackWhiteListLoader depend only on IFilesystemServices.
 */
using System.IO;

namespace EmailScanningSettingsUI
{
    public class FilesystemServices : IFilesystemServices
    {
        public void RenameFile(string source, string destination)
        {
            File.Move(source, destination);
        }

        public bool FileExists(string path)
        {
            return File.Exists(path);
        }

        public string[] ReadLinesFromFile(string path)
        {
            return File.ReadAllLines(path);
        }
    }
}

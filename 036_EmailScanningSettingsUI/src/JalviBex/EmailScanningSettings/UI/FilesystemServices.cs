/*
 * Passes file operations straight to System.IO.File behind IFilesystemServices.
 */
using System.IO;
using JetBrains.Annotations;

namespace JalviBex.EmailScanningSettings.UI
{
    [UsedImplicitly]
    public class FilesystemServices : IFilesystemServices
    {
        public void RenameFile(string source, string destination)
        {
            // File.Move throws if destination already exists, so the legacy loader finds a free
            // backup name before calling this.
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

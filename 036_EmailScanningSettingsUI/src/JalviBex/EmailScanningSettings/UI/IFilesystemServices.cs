/*
 * Puts file existence checks, renaming and reading a file's lines behind an interface.
 */
namespace JalviBex.EmailScanningSettings.UI
{
    public interface IFilesystemServices
    {
        bool FileExists(string path);
        void RenameFile(string source, string destination);
        string[] ReadLinesFromFile(string path);
    }
}

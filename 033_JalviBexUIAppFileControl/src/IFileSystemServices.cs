using System.IO;

namespace JalviBex.UI.AppFileControl
{
    internal interface IFileSystemServices
    {
        void DeleteFile(string filePath);
        bool DirectoryExists(string directoryPath);
        bool FileExists(string filePath);
        DriveType GetDriveTypeFromDirectoryPath(string directoryPath);
    }
}

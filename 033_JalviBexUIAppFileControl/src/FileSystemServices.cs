/*
 * Thin wrappers over System.IO for deleting files, testing whether files and directories exist,
 * and finding the drive type of a path's root. ExcludedItemManager uses the drive type to decide
 * on UNC conversion.
 */
using System;
using System.IO;
using NLog;

namespace JalviBex.UI.AppFileControl
{
    internal class FileSystemServices : IFileSystemServices
    {
        private static Logger _logger = LogManager.GetCurrentClassLogger();

        public void DeleteFile(string filePath)
        {
            try
            {
                // File.Delete does not throw for a missing file, and a missing directory is
                // swallowed here, so deleting an absent file does nothing either way.
                File.Delete(filePath);
            }
            catch (DirectoryNotFoundException)
            {
                //Do nothing
            }
        }

        public bool DirectoryExists(string directoryPath)
        {
            return Directory.Exists(directoryPath);
        }

        public bool FileExists(string filePath)
        {
            return File.Exists(filePath);
        }

        public DriveType GetDriveTypeFromDirectoryPath(string directoryPath)
        {
            try
            {
                // The root of the path selects the drive; any failure is logged and reported as
                // DriveType.Unknown instead of being thrown.
                var dirInfo = new DirectoryInfo(directoryPath);
                DriveInfo driveInfo = new DriveInfo(dirInfo.Root.FullName);
                return driveInfo.DriveType;
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "Failed to get drive type");
            }

            return DriveType.Unknown;
        }
        
    }
}

/*
 * Decides whether a folder may be added to the protected list, checking in a fixed order. UNC
 * paths are accepted at once. The system drive root and anything under a configured unsafe path
 * are rejected. A remaining folder must sit on a fixed drive. Each UNC acceptance and each
 * rejection is logged with the path.
 */
using System;
using System.IO;
using System.Linq;
using JalviBex.Api;
using JalviBex.UI.AppFileControl.Helpers;
using NLog;

namespace JalviBex.UI.AppFileControl
{
    internal class ProtectedFolderValidator
    {
        public ProtectedFolderValidator(ISettings cosmosSettings, IFileSystemServices fileSystemServices)
        {
            _cosmosSettings = cosmosSettings;
            _fileSystemServices = fileSystemServices;
        }

        public bool IsSafePathToProtect(string pathToProtect)
        {
            if (pathToProtect.IsUncPath())
            {
                _logger.Info("UNC path was detected: " + pathToProtect);
                return true;
            }

            // The default is the root of the system directory, for example C:\, and a setting can
            // override it. Only the root itself is rejected here, not folders beneath it.
            var systemDriveDefaultPath = Path.GetPathRoot(Environment.SystemDirectory);
            var systemDrivePath = _cosmosSettings.GetValue("windows.access_control.internal.protected_path_unsafe_system_drive", systemDriveDefaultPath);
            var isSystemDrive = DirectoryPathComparer.Instance.Equals(systemDrivePath, pathToProtect);
            if (isSystemDrive)
            {
                _logger.Info("Unsafe system drive was detected: " + pathToProtect);
                return false;
            }

            var unsafePaths = _cosmosSettings.GetValue<string[]>("windows.access_control.internal.protected_path_unsafe", Array.Empty<string>());
            // Example: the unsafe entry C:\Windows and the path C:\Windows\Temp become C:\Windows\
            // and C:\Windows\Temp\, so IsBaseOf is true. The entry itself also matches.
            var isUnsafePath = unsafePaths.Any(item => IsParentPath(item, pathToProtect));
            if (isUnsafePath)
            {
                _logger.Info("Unsafe path was detected: " + pathToProtect);
                return false;
            }

            var driveType = _fileSystemServices.GetDriveTypeFromDirectoryPath(pathToProtect);
            var isFixedDrive = driveType == DriveType.Fixed;
            if (!isFixedDrive)
            {
                _logger.Info($"Unsupported drive type was detected: {driveType}; {pathToProtect}");
                return false;
            }

            return true;
        }

        /// <summary>
        /// Both paths must be absolute, since the Uri constructor throws on a relative one.
        /// </summary>
        private static bool IsParentPath(string parentPath, string childPath)
        {
            var parentUri = new Uri(EnsureSingleTrailingDirectorySeparator(parentPath));
            var childUri = new Uri(EnsureSingleTrailingDirectorySeparator(childPath));
            return parentUri.IsBaseOf(childUri); // Compares case insensitively
        }

        /// <summary>
        /// Appending exactly one separator makes the last folder a complete segment, so C:\Data is
        /// not taken as the parent of C:\DataOld. An input such as C:\Data\\ is first trimmed to
        /// C:\Data.
        /// </summary>
        private static string EnsureSingleTrailingDirectorySeparator(string directoryPath)
        {
            var pathWithoutTrailingSeparators = directoryPath.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
            return pathWithoutTrailingSeparators + Path.DirectorySeparatorChar;
        }

        private readonly ISettings _cosmosSettings;
        private readonly IFileSystemServices _fileSystemServices;
        private static Logger _logger = LogManager.GetCurrentClassLogger();
    }
}

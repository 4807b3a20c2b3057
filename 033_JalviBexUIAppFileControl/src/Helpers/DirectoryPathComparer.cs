/*
 * Treats two directory paths as equal when they normalize alike. Each string is parsed as a Uri
 * and its LocalPath is taken. Trailing separators are trimmed, repeated slashes are collapsed, and
 * the results are compared ignoring case. Two nulls are equal, and one null is not. Example:
 * "C:\Data\" and "c:/data" both become a drive path with no trailing slash, and they match.
 */
using NLog;
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;

namespace JalviBex.UI.AppFileControl.Helpers
{
    internal class DirectoryPathComparer : IEqualityComparer<string>
    {
        public static readonly DirectoryPathComparer Instance = new DirectoryPathComparer();

        private static readonly Logger _logger = LogManager.GetCurrentClassLogger();

        public bool Equals(string directoryPath1, string directoryPath2)
        {
            if (directoryPath1 == null && directoryPath2 == null)
            {
                return true;
            }
            return directoryPath1 != null 
                   && directoryPath2 != null
                   && Normalize(directoryPath1).Equals(Normalize(directoryPath2), StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Upper-casing before hashing keeps the hashes equal for paths that Equals matches
        /// ignoring case.
        /// </summary>
        public int GetHashCode(string directoryPath) => Normalize(directoryPath).ToUpperInvariant().GetHashCode();

        private string Normalize(string nonNormalizedPath)
        {
            try
            {
                return RemoveDoubleSeparators(new Uri(nonNormalizedPath).LocalPath
                    .TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar));
            }
            catch (FormatException exception)
            {
                // Strings that Uri cannot parse, such as relative paths, are logged and then
                // compared as given.
                _logger.Error(exception, "Invalid path: " + nonNormalizedPath);
                return nonNormalizedPath;
            }
        }

        // Collapses runs of forward or back slashes into a single backslash.
        private string RemoveDoubleSeparators(string directoryPath)
        {
            directoryPath = Regex.Replace(directoryPath, @"/+", @"\\");
            directoryPath = Regex.Replace(directoryPath, @"\\+", @"\\");
            return directoryPath;
        }        
    }
}

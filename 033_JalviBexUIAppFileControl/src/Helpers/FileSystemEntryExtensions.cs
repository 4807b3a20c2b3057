/*
 * Orders entries by Type and then by DisplayName with the default comparers, returning a new list
 * and leaving the source untouched.
 */
using System.Collections.Generic;
using System.Linq;

using JalviBex.UI.AppFileControl.ViewModel;

namespace JalviBex.UI.AppFileControl.Helpers
{
    internal static class FileSystemEntryExtensions
    {
        public static IReadOnlyCollection<FileSystemEntry> SortByTypeAndName(this IEnumerable<FileSystemEntry> fileSystemEntries)
        {
            return fileSystemEntries
                .OrderBy(item => item.Type)
                .ThenBy(item => item.DisplayName)
                .ToList();
        }
    }
}

/*
 * Directory entries provider that always reports nothing, returning a new empty array on each
 * call.
 */
using JalviBex.UI.AppFileControl.ViewModel;
using System.Collections.Generic;

namespace JalviBex.UI.AppFileControl
{
    internal class NoEntriesProvider : IDirectoryEntriesProvider
    {
        public IReadOnlyCollection<FileSystemEntry> GetEntries()
        {
            return new FileSystemEntry[]{};
        }
    }
}

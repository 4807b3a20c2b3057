using System.Collections.Generic;
using JalviBex.UI.AppFileControl.ViewModel;

namespace JalviBex.UI.AppFileControl
{
    internal interface IDirectoryEntriesProvider
    {
        IReadOnlyCollection<FileSystemEntry> GetEntries();
    }
}

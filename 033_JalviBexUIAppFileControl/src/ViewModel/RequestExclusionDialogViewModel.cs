/*
 * Backs a dialog for choosing an item to exclude. Directory entries are fetched once in the
 * constructor, and the first entry by type and name is expanded. The Add and Cancel commands only
 * raise the Added and Cancelled events, and subscribers read ExclusionItem themselves.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using JalviBex.UI.AppFileControl.Helpers;
using JalviBex.Wpf.Commands;

namespace JalviBex.UI.AppFileControl.ViewModel
{
    internal class RequestExclusionDialogViewModel
    {
        readonly IDirectoryEntriesProvider _directoryEntriesProvider;

        /// <summary>
        /// Starting each event with an empty handler lets it be raised without subscribers and
        /// without a null check.
        /// </summary>
        public event System.Action Added = () => { };
        public event System.Action Cancelled = () => { };

        public RequestExclusionDialogViewModel(IDirectoryEntriesProvider directoryEntriesProvider)
        {
            _directoryEntriesProvider = directoryEntriesProvider;
            AddCommand = new RelayCommand(_ => OnAddCommand());
            CancelCommand = new RelayCommand(_ => OnCancelCommand());
            FileSystemEntries = _directoryEntriesProvider.GetEntries();
            ExpandFirstEntry(FileSystemEntries);
        }

        public IReadOnlyCollection<FileSystemEntry> FileSystemEntries { get; }

        public string ExclusionItem { get; set; }

        public ICommand AddCommand { get; }
        public ICommand CancelCommand { get; }

        private void OnAddCommand()
        {
            Added();
        }

        private void OnCancelCommand()
        {
            Cancelled();
        }

        private static void ExpandFirstEntry(IReadOnlyCollection<FileSystemEntry> fileSystemEntries)
        {
            // Sorting builds a new list, so FileSystemEntries keeps its own order. An empty set
            // has no entry to expand.
            var firstEntry = fileSystemEntries.SortByTypeAndName().FirstOrDefault();
            if (firstEntry == null)
            {
                return;
            }
            firstEntry.IsExpanded = true;
        }        
    }
}

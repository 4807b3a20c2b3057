/*
 * Represents one file, directory or drive node for the tree view, with selection and expansion
 * flags that raise change notifications and children supplied by an injected provider.
 */
using System.Collections.Generic;
using System.IO;
using JalviBex.Tools;

namespace JalviBex.UI.AppFileControl.ViewModel
{
    /// <summary>
    /// Generic filesystem entry class. Can represent a directory or a file.
    /// </summary>
    class FileSystemEntry : NotifyPropertyChangedBase
    {
        private readonly IDirectoryEntriesProvider _directoryEntriesProvider;
        private bool _isSelected;
        private bool _isExpanded;

        public FileSystemEntry(IDirectoryEntriesProvider directoryEntriesProvider,
            string path,
            FileSystemEntryType type)
        {
            _directoryEntriesProvider = directoryEntriesProvider;

            FullPath = path;
            Type = type;
            DisplayName = GetDisplayName(path, type);
        }

        public string FullPath { get; set; }
        public FileSystemEntryType Type { get; set; }
        public string DisplayName { get; set; }

        public bool IsSelected
        {

            get => _isSelected;

            set => Set(ref _isSelected, value);
        }

        public bool IsExpanded
        {
            get => _isExpanded;

            set => Set(ref _isExpanded, value);
        }

        /// <summary>
        /// The provider is queried on every read, so children are not cached by this entry.
        /// </summary>
        public IReadOnlyCollection<FileSystemEntry> ChildEntries => _directoryEntriesProvider.GetEntries();



        private static string GetDisplayName(string path, FileSystemEntryType type)
        {
            switch (type)
            {
                case FileSystemEntryType.File: 
                case FileSystemEntryType.Directory:
                    // Files and directories show only their last path component, e.g.
                    // C:\Users\Docs gives Docs; a path ending in a separator gives an empty name.
                    return Path.GetFileName(path);

                case FileSystemEntryType.LocalDrive:
                case FileSystemEntryType.ExternalDrive:
                // Drives and any other type show the full path unchanged, such as C:\.
                default:
                    return path;
            }
        }
    }
}

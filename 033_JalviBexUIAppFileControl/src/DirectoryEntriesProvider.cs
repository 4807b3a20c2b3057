/*
 * Lists file-system entries lazily. An empty base path lists the drives; any other path lists its
 * directories and files. Each drive or directory gets its own provider for its children, and files
 * share one provider that lists nothing.
 */
using System.Collections.Generic;
using System.IO;
using JalviBex.UI.AppFileControl.ViewModel;

namespace JalviBex.UI.AppFileControl
{
	class DirectoryEntriesProvider : IDirectoryEntriesProvider
	{
		private const string Root = "";
		private readonly string _basePath;

		private static readonly NoEntriesProvider _noEntriesProvider = new NoEntriesProvider();

		public DirectoryEntriesProvider( string basePath = "" )
		{
			_basePath = basePath;
		}

		public IReadOnlyCollection<FileSystemEntry> GetEntries()
		{
			if ( _basePath == Root )
			{
				return GetDrives();
			}
			else
			{
				return GetDirectoriesAndFiles();
			}
		}

		private IReadOnlyCollection<FileSystemEntry> GetDrives()
		{
			var entries = new List<FileSystemEntry>();

			foreach ( var drive in DriveInfo.GetDrives() )
			{
				var fullPath = drive.RootDirectory.FullName;
				var provider = new DirectoryEntriesProvider( fullPath );
				// Only fixed drives count as local; every other drive type, such as removable or
				// network drives, is marked external.
				var entryType = drive.DriveType == DriveType.Fixed ? FileSystemEntryType.LocalDrive : FileSystemEntryType.ExternalDrive;

				entries.Add( new FileSystemEntry( provider, fullPath, entryType ) );
			}

			return entries;
		}

		private IReadOnlyCollection<FileSystemEntry> GetDirectoriesAndFiles()
		{
			var entries = new List<FileSystemEntry>();

			// Exceptions from enumerating the path, such as denied access, propagate to the
			// caller.
			foreach ( var fileSystemEntry in Directory.EnumerateFileSystemEntries( _basePath ) )
			{
				// Each entry is classified by checking whether it exists as a directory; anything
				// else is treated as a file.
				if ( Directory.Exists( fileSystemEntry ) )
				{
					var provider = new DirectoryEntriesProvider( fileSystemEntry );
					entries.Add( new FileSystemEntry( provider, fileSystemEntry, FileSystemEntryType.Directory ) );
				}
				else
				{
					entries.Add( new FileSystemEntry( _noEntriesProvider, fileSystemEntry, FileSystemEntryType.File ) );
				}
			}

			return entries;
		}
	}
}

/*
 * Manages the blocked-app entries kept in settings. Allow adds the path to the exclusions, and
 * Delete removes the file from disk. After either step succeeds, the matching entries are removed
 * from settings. Settings refreshes are passed on as BlockedAppsChanged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NLog;
using JalviBex.UI.AppFileControl.Helpers;
using JalviBex.UI.AppFileControl.Model;

namespace JalviBex.UI.AppFileControl
{
	class BlockedAppManager
	{
		private static NLog.Logger _logger = LogManager.GetCurrentClassLogger();

		private readonly ExcludedItemManager _excludedItemManager;
		private readonly IFileSystemServices _fileSystemServices;
		private readonly BlockedAppsSettings _settings;

		/// <summary>
		/// Starts with an empty handler, so it can be raised without a null check.
		/// </summary>
		public event Action BlockedAppsChanged = () => { };

		public BlockedAppManager( BlockedAppsSettings blockedAppsSettings, ExcludedItemManager excludedItemManager, IFileSystemServices fileSystemServices )
		{
			_settings = blockedAppsSettings;
			_excludedItemManager = excludedItemManager;
			_fileSystemServices = fileSystemServices;

			_settings.Refreshed += OnBlockedAppsChanged;
		}

		public IReadOnlyCollection<BlockedAppDescription> LoadItems()
		{
			// Only entries marked IsViewable are returned.
			return _settings.BlockedAppDescriptions
				.LoadItems()
				.Where( item => item.IsViewable )
				.ToList();
		}

		public void Allow( BlockedAppDescription blockedApp )
		{
			// The exclusion comes first, so if it throws, the entry stays in settings.
			_excludedItemManager.ExcludePath( blockedApp.FullPath );
			RemoveFromSettings( blockedApp.FullPath );
			_logger.Info( $"Blocked app '{blockedApp.FullPath}' was allowed" );
		}

		/// <summary>
		/// Deletes the specified blocked app
		/// </summary>
		public void Delete( BlockedAppDescription blockedApp )
		{
			// If the file deletion throws, the settings entry is kept.
			_fileSystemServices.DeleteFile( blockedApp.FullPath );
			RemoveFromSettings( blockedApp.FullPath );
			_logger.Info( $"Blocked app '{blockedApp.FullPath}' was deleted" );
		}

		public void RemoveFromSettings( string path )
		{
			if ( string.IsNullOrEmpty( path ) )
			{
				_logger.Error( "Cannot remove a blocked app by an empty path" );
				return;
			}

			// Removes every entry whose FullPath or Exploit equals the path, ignoring case, so
			// "C:\A.exe" also removes an entry stored as "c:\a.exe".
			_settings.BlockedAppDescriptions.Remove( item => IsMatchingApp( item, path ) );
			_logger.Info( $"Path '{path}' was removed from settings" );
		}

		private void OnBlockedAppsChanged()
		{
			BlockedAppsChanged();
		}

		private bool IsMatchingApp( BlockedAppDescription blockedApp, string path )
		{
			return path.EqualsIgnoreCase( blockedApp.FullPath ) || path.EqualsIgnoreCase( blockedApp.Exploit );
		}
	}
}

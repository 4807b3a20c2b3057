/*
 * Builds localized confirmation dialogs for deleting or allowing blocked apps and returns the
 * user's answer. The dialog keys and the item text depend on whether one item or several are
 * selected. An empty list returns false without showing any dialog. Delete asks at information
 * severity without a password. Allow asks at warning severity, requires the password and shows an
 * extra lower text.
 */
using System.Collections.Generic;
using System.Globalization;
using JalviBex.UI.AppFileControl.Model;

namespace JalviBex.UI.AppFileControl
{
	class BlockedAppsDialogServices
	{
		public BlockedAppsDialogServices( IConfirmationRequester confirmationRequester, IResourceLoader resourceLoader )
		{
			_confirmationRequester = confirmationRequester;
			_resourceLoader = resourceLoader;
		}

		public bool ConfirmDelete( IReadOnlyList<BlockedAppDescription> blockedApps )
		{
			if ( blockedApps.Count == 0 )
			{
				return false;
			}

			var title = _resourceLoader.LoadString( blockedApps.Count == 1 ? "AppFileControl.BlockedTab.DialogTitle.DeleteItem" : "AppFileControl.BlockedTab.DialogTitle.DeleteMultipleItems" );
			var message = _resourceLoader.LoadString( blockedApps.Count == 1 ? "AppFileControl.BlockedTab.DialogText.DeleteItem" : "AppFileControl.BlockedTab.DialogText.DeleteMultipleItems" );
			return _confirmationRequester.RequestConfirmation( true, ConfirmationSeverity.Information, title, message, GetAppsDisplayName( blockedApps ), "", false );
		}

		public bool ConfirmAllow( IReadOnlyList<BlockedAppDescription> blockedApps )
		{
			if ( blockedApps.Count == 0 )
			{
				return false;
			}

			// The first item's reason is used only when exactly one item is selected; with several
			// items the generic multiple-item keys are used.
			var isExploit = blockedApps[0].Reason == AppBlockReason.Exploit;
			// Nested choice: a single exploit uses the Exploit keys, a single other app uses the
			// App keys, and more than one item uses the MultipleItems keys.
			var title = _resourceLoader.LoadString( blockedApps.Count == 1 ? isExploit ? "AppFileControl.BlockedTab.DialogTitle.AllowExploit" : "AppFileControl.BlockedTab.DialogTitle.AllowApp" : "AppFileControl.BlockedTab.DialogTitle.AllowMultipleItems" );
			var message = _resourceLoader.LoadString( blockedApps.Count == 1 ? isExploit ? "AppFileControl.BlockedTab.DialogText.AllowExploitUpper" : "AppFileControl.BlockedTab.DialogText.AllowAppUpper" : "AppFileControl.BlockedTab.DialogText.AllowMultipleItemsUpper" );
			var itemText = _resourceLoader.LoadString( blockedApps.Count == 1 ? isExploit ? "AppFileControl.BlockedTab.DialogText.AllowExploitLower" : "AppFileControl.BlockedTab.DialogText.AllowAppLower" : "AppFileControl.BlockedTab.DialogText.AllowMultipleItemsLower" );
			return _confirmationRequester.RequestConfirmation( true, ConfirmationSeverity.Warning, title, message, GetAppsDisplayName( blockedApps ), itemText, true );
		}

		private string GetAppsDisplayName( IReadOnlyList<BlockedAppDescription> blockedApps )
		{
			// One item shows its full path, while several items show a count, so 3 items fill the
			// resource's first placeholder with 3.
			if ( blockedApps.Count == 1 )
			{
				return blockedApps[0].FullPath;
			}
			else
			{
				return string.Format( CultureInfo.CurrentCulture,
					_resourceLoader.LoadString( "AppFileControl.BlockedTab.DialogText.MultipleItems" ),
					blockedApps.Count );
			}
		}

		private readonly IConfirmationRequester _confirmationRequester;
		private readonly IResourceLoader _resourceLoader;
	}
}

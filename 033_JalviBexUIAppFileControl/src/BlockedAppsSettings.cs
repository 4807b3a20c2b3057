/*
 * Gives access to the blocked-app list stored under a fixed settings key and registers it as the
 * only refreshable, so Refresh and Refreshed pass through to that list.
 */
using JalviBex.Api;
using JalviBex.UI.AppFileControl.Model;

namespace JalviBex.UI.AppFileControl
{
	class BlockedAppsSettings : AggregatedRefreshable
	{
		public BlockedAppsSettings( ISettings cosmosSettings )
		{
			BlockedAppDescriptions = new SettingListManager<BlockedAppDescription>( cosmosSettings, "windows.computer_security.internal.blocked_apps" );
			SetRefreshables( new IRefreshable[] { BlockedAppDescriptions } );
		}

		public SettingListManager<BlockedAppDescription> BlockedAppDescriptions { get; }
	}
}

/*
 * Builds two boolean setting providers for the offload scanning agent from the given settings
 * source, each given false as its last argument, and hands both to the base class as its
 * refreshables.
 */
using JalviBex.Api;

namespace JalviBex.UI.AppFileControl
{
    internal class OffloadScanningSettings : AggregatedRefreshable
    {
        public OffloadScanningSettings(ISettings cosmosSettings)
        {
            OffloadScanningActivated = new SettingValueProvider<bool>(cosmosSettings, "windows.offload_scanning_agent.activated", false);
            OffloadScanningEnabled = new SettingValueProvider<bool>(cosmosSettings, "windows.offload_scanning_agent.enabled", false);

            // Both properties are assigned above, so this array holds the two providers rather
            // than nulls.
            SetRefreshables(new IRefreshable[]
            {
                OffloadScanningActivated,
                OffloadScanningEnabled,
            });
        }
        public SettingValueProvider<bool> OffloadScanningActivated { get; }
        public SettingValueProvider<bool> OffloadScanningEnabled { get; }
    }
}

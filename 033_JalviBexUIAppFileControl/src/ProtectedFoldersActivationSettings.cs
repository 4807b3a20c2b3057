/*
 * Exposes the access-control and advanced-behavior-blocking activated states as boolean setting
 * providers that default to false. Registering both with the aggregate lets one Refresh call
 * update them together.
 */
using JalviBex.Api;

namespace JalviBex.UI.AppFileControl
{
    internal class ProtectedFoldersActivationSettings : AggregatedRefreshable
    {
        public ProtectedFoldersActivationSettings(ISettings cosmosSettings)
        {
            AccessControlActivated = new SettingValueProvider<bool>(cosmosSettings, "windows.access_control.activated", false);
            AdvancedBehaviorBlockingActivated = new SettingValueProvider<bool>(cosmosSettings, "windows.advanced_behavior_blocking.activated", false);

            SetRefreshables(
                AccessControlActivated,
                AdvancedBehaviorBlockingActivated);
        }

        public SettingValueProvider<bool> AccessControlActivated { get; }
        public SettingValueProvider<bool> AdvancedBehaviorBlockingActivated { get; }
    }
}

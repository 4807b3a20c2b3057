/*
 * Bundles three boolean settings: the access-control, advanced-behavior-blocking and DeepGuard
 * enabled states, each false when unset. SetRefreshables registers all three, so refreshing this
 * aggregate refreshes every provider in one call.
 */
using JalviBex.Api;

namespace JalviBex.UI.AppFileControl
{
    internal class ProtectedFoldersEnablingSettings : AggregatedRefreshable
    {
        public ProtectedFoldersEnablingSettings(ISettings cosmosSettings)
        {
            AccessControlEnabled = new SettingValueProvider<bool>(cosmosSettings, "windows.access_control.enabled", false);
            AdvancedBehaviorBlockingEnabled = new SettingValueProvider<bool>(cosmosSettings, "windows.advanced_behavior_blocking.enabled", false);
            DeepGuardEnabled = new SettingValueProvider<bool>(cosmosSettings, "windows.realtime_scanning.deepguard.deepguard_enabled", false);

            SetRefreshables(
                AccessControlEnabled,
                AdvancedBehaviorBlockingEnabled,
                DeepGuardEnabled);
        }

        public SettingValueProvider<bool> AccessControlEnabled { get; }
        public SettingValueProvider<bool> AdvancedBehaviorBlockingEnabled { get; }
        public SettingValueProvider<bool> DeepGuardEnabled { get; }
    }
}

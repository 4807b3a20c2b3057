/*
 * Holds the quarantine update stamp, the allow-releasing flag (true when unset) and the releasing
 * password (empty when unset). Only UpdateStamp is registered for aggregated refresh; the other
 * two providers are not in the refresh set.
 */
using System;
using JalviBex.Api;

namespace JalviBex.UI.AppFileControl
{
    internal class QuarantineSettings : AggregatedRefreshable
    {
        public QuarantineSettings(ISettings cosmosSettings)
        {
            UpdateStamp = new SettingValueProvider<UInt64>(cosmosSettings, "status.windows.quarantine_updated", 0);
            UpdateStamp.GetValue();

            AllowReleasing = new SettingValueProvider<bool>(cosmosSettings, "windows.quarantine.allow_releasing", true);
            ReleasingPassword = new SettingValueProvider<string>(cosmosSettings, "windows.quarantine.releasing_password", "");

            SetRefreshables(UpdateStamp);
        }

        public SettingValueProvider<UInt64> UpdateStamp { get; }
        public SettingValueProvider<bool> AllowReleasing { get; }
        public SettingValueProvider<string> ReleasingPassword { get; }
    }
}

/*
 * Holds the setting keys for spam control and for the sender lists an admin has allowed or
 * blocked. The status key is the enabled key with a "status." prefix, so the two can be told
 * apart.
 */
namespace JalviBex.EmailScanningSettings.UI
{
    static class CosmosConstants
    {
        public const string SpamControlEnabledStatusSetting = "status.windows.email_scanning.spam_control.enabled";
        public const string SpamControlEnabledSetting = "windows.email_scanning.spam_control.enabled";
        public const string SendersWhitelistedByAdmin = "windows.email_scanning.senders_whitelisted_by_admin";
        public const string SendersBlacklistedByAdmin = "windows.email_scanning.senders_blacklisted_by_admin";
    }
}

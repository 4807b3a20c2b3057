/*
 * Setting key strings for whether spam control is enabled, its status, and the sender lists that
 * an admin allows or blocks.
 */
using System;

namespace EmailScanningSettingsUI
{
    static class CosmosConstants
    {
        public const String SpamControlEnabledStatusSetting = "status.windows.email_scanning.spam_control.enabled";
        public const String SpamControlEnabledSetting = "windows.email_scanning.spam_control.enabled";
        public const String SendersWhitelistedByAdmin = "windows.email_scanning.senders_whitelisted_by_admin";
        public const String SendersBlacklistedByAdmin = "windows.email_scanning.senders_blacklisted_by_admin";
    }
}

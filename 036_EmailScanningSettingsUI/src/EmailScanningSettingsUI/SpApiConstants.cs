/*
 * Current-user property keys for email-scan exclusions and blocked senders, separate from the
 * setting keys in CosmosConstants.
 */
using System;

namespace EmailScanningSettingsUI
{
    static class SpApiConstants
    {
        public const String EmailScanExclusionsSetting = "sp.current_user.prop.nif2.email_scan.exclusions";
        public const String EmailScanBlockedSendersSetting = "sp.current_user.prop.nif2.email_scan.blocked_senders";
    }
}

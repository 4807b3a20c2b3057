/*
 * Holds the setting keys for the current user's email scan exclusions and blocked senders.
 */
namespace JalviBex.EmailScanningSettings.UI
{
    static class SpApiConstants
    {
        public const string EmailScanExclusionsSetting = "sp.current_user.prop.nif2.email_scan.exclusions";
        public const string EmailScanBlockedSendersSetting = "sp.current_user.prop.nif2.email_scan.blocked_senders";
    }
}

/*
 * Takes a list of sender strings to store as the senders.
 */
namespace EmailScanningSettingsUI
{
    interface IEmailSenderListUpdater
    {
        void SetSenders(string[] senders);
    }
}

/*
 * Defines reading sender entries, each with an admin flag, and writing back a list of plain sender
 * strings.
 */
using JalviBex.EmailScanningSettings.UI.Model;

namespace JalviBex.EmailScanningSettings.UI
{
    interface IEmailSenderListProvider
    {
        SenderItem[] GetSenders();
    }

    interface IEmailSenderListUpdater
    {
        void SetSenders(string[] senders);
    }
}

/*
 * Supplies the current sender entries as an array of SenderItem.
 */
using EmailScanningSettingsUI.Model;

namespace EmailScanningSettingsUI
{
    interface IEmailSenderListProvider
    {
        SenderItem[] GetSenders();
    }
}

/*
 * An immutable sender entry that pairs an address mask with whether an administrator, rather than
 * the user, defined it.
 */
namespace EmailScanningSettingsUI.Model
{
    internal class SenderItem
    {
        public SenderItem(string senderAddressMask, bool isSetByAdmin)
        {
            SenderAddressMask = senderAddressMask;
            IsSetByAdmin = isSetByAdmin;
        }

        public string SenderAddressMask { get; }
        public bool IsSetByAdmin { get; }
    }
}

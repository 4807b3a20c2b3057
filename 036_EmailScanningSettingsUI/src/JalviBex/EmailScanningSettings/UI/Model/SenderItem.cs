/*
 * Each sender entry pairs an address mask with a flag for whether an admin set it. Both values are
 * set in the constructor and cannot change afterwards.
 */
namespace JalviBex.EmailScanningSettings.UI.Model
{
    class SenderItem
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

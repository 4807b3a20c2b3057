/*
 * Stores the current user's sender list under one SpApi setting name.
 */
using JalviBex.Api;
using JetBrains.Annotations;

namespace JalviBex.EmailScanningSettings.UI
{
    [UsedImplicitly]
    internal class EmailSenderListUpdater : IEmailSenderListUpdater
    {
        private readonly SpApi _spApi;
        private readonly string _senderListSettingName;

        public EmailSenderListUpdater(SpApi spApi, string senderListSettingName)
        {
            _spApi = spApi;
            _senderListSettingName = senderListSettingName;
        }

        public void SetSenders(string[] senders)
        {
            // The whole list is written as a multi-string value; EmailSenderListProvider reads the
            // same name back as JSON.
            _spApi.SetMultiString(_senderListSettingName, senders);
        }
    }
}

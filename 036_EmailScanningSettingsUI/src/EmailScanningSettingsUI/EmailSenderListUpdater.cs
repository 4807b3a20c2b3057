/*
 * Saves one sender list, such as the whitelist or the blacklist, into a single SpApi multi-string
 * setting named at construction.
 */
using JalviBex.Api;

namespace EmailScanningSettingsUI
{
    internal class EmailSenderListUpdater : IEmailSenderListUpdater
    {
        private readonly SpApi _spApi;
        private readonly string _senderListSettingName;

        public EmailSenderListUpdater(
            SpApi spApi, 
            string senderListSettingName)
        {
            _spApi = spApi;
            _senderListSettingName = senderListSettingName;
        }

        public void SetSenders(string[] senders)
        {
            // The array is passed on as given, with no trimming, deduplication or filtering of
            // empty entries.
            _spApi.SetMultiString(_senderListSettingName, senders);
        }
    }
}

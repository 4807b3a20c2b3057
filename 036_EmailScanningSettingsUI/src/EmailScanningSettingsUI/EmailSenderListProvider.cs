using System.Linq;
using JalviBex.Api;
using EmailScanningSettingsUI.Model;

namespace EmailScanningSettingsUI
{
    // Represents class that is 'repository' that abstracts reading a list of whitelisted email senders.
    // The list of whitelisted senders are from two different places:
    // - User-defined whitelist send that is set per user
    // - Admin-defined whitelist set that is set wide across the system and can contain also pre-defined values not modifyable by user.
    internal class EmailSenderListProvider : IEmailSenderListProvider
    {
        private readonly CosmosApi _cosmosApi;
        private readonly SpApi _spApi;
        private readonly string _globalSendersSettingName;
        private readonly string _currentUserSendersSettingName;

        public EmailSenderListProvider(
            CosmosApi cosmosApi, 
            SpApi spApi, 
            string globalSendersSettingName,
            string currentUserSendersSettingName)
        {
            _cosmosApi = cosmosApi;
            _spApi = spApi;
            _globalSendersSettingName = globalSendersSettingName;
            _currentUserSendersSettingName = currentUserSendersSettingName;
        }

        /// <summary>
        /// Admin entries come first, then the current user's, and duplicates across the two are
        /// kept as separate items.
        /// </summary>
        public SenderItem[] GetSenders()
        {
            // A missing setting yields "[]", which deserializes to an empty array, so a list that
            // was never set shows as empty.
            var globalSenders = _cosmosApi.GetJson(_globalSendersSettingName, defaultValue: "[]")
                                    .ToStringArray()
                                    .Select(globalSender => new SenderItem(globalSender, isSetByAdmin: true))
                                    .ToArray();

            // The user list is read through SpApi while the global list comes from CosmosApi.
            var currentUserSenders = _spApi.GetJson(_currentUserSendersSettingName, defaultValue: "[]")
                                        .ToStringArray()
                                        .Select(currentUserSender => new SenderItem(currentUserSender, isSetByAdmin: false))
                                        .ToArray();

            return globalSenders.Concat(currentUserSenders).ToArray();
        }
    }
}

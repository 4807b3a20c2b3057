/*
 * Builds one sender list for display from two JSON string arrays. Administrator entries are read
 * through CosmosApi, and the current user's entries through SpApi. Each entry becomes a SenderItem
 * whose flag is true for administrator entries and false for user ones.
 */
using System.Linq;
using JalviBex.Api;
using JalviBex.EmailScanningSettings.UI.Model;
using JetBrains.Annotations;

namespace JalviBex.EmailScanningSettings.UI
{
    [UsedImplicitly]
    internal class EmailSenderListProvider : IEmailSenderListProvider
    {
        private readonly CosmosApi _cosmosApi;
        private readonly SpApi _spApi;
        private readonly string _globalSendersSettingName;
        private readonly string _currentUserSendersSettingName;

        public EmailSenderListProvider(CosmosApi cosmosApi, SpApi spApi,
            string globalSendersSettingName, string currentUserSendersSettingName)
        {
            _cosmosApi = cosmosApi;
            _spApi = spApi;
            _globalSendersSettingName = globalSendersSettingName;
            _currentUserSendersSettingName = currentUserSendersSettingName;
        }

        public SenderItem[] GetSenders()
        {
            // A missing setting yields "[]", so a list that was never set reads as empty instead
            // of failing.
            var globalSenders = _cosmosApi
                .GetJson(_globalSendersSettingName, "[]")
                .ToStringArray()
                .Select(globalSender => new SenderItem(globalSender, true))
                .ToArray();
            var currentUserSenders = _spApi
                .GetJson(_currentUserSendersSettingName, "[]")
                .ToStringArray()
                .Select(
                    currentUserSender => new SenderItem(currentUserSender, false))
                .ToArray();
            // Administrator entries come first, and an entry present in both sources appears
            // twice.
            return globalSenders.Concat(currentUserSenders).ToArray();
        }
    }
}

using JalviBex.Api;

namespace JalviBex.UI.AppFileControl
{
    internal interface ISettingsRestorer
    {
        void RestoreDefaultValue(string settingName);
    }

    /// <summary>
    /// Resets a setting in the store, so its default value reads back.
    /// </summary>
    internal class SettingsRestorer : ISettingsRestorer
    {
        public SettingsRestorer(CosmosApi cosmosApi)
        {
            _cosmosApi = cosmosApi;
        }

        public void RestoreDefaultValue(string settingName)
        {
            _cosmosApi.ResetToDefault(settingName);
        }

        private readonly CosmosApi _cosmosApi;
    }
}

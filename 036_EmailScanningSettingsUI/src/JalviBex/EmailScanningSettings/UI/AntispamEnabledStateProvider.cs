/*
 * Reads the antispam state for the settings window from CosmosApi: the current value comes from
 * one setting, while whether the user may change it comes from the constraints of a second
 * setting.
 */
using JalviBex.Api;
using JetBrains.Annotations;

namespace JalviBex.EmailScanningSettings.UI
{
    [UsedImplicitly]
    internal class AntispamEnabledStateProvider : IAntispamEnabledStateProvider
    {
        private readonly CosmosApi _cosmosApi;
        private readonly string _antispamStatusSettingName;
        private readonly string _antispamEnabledSettingName;

        public AntispamEnabledStateProvider(CosmosApi cosmosApi, string antispamStatusSettingName, string antispamEnabledSettingName)
        {
            _cosmosApi = cosmosApi;
            _antispamStatusSettingName = antispamStatusSettingName;
            _antispamEnabledSettingName = antispamEnabledSettingName;
        }

        public bool GetAntispamEnabledState()
        {
            // A missing status setting reads as false through the GetBool extension.
            return _cosmosApi.GetBool(_antispamStatusSettingName, false);
        }

        public bool IsAntispamEnabledStateReadOnly()
        {
            return _cosmosApi.GetConstraints(_antispamEnabledSettingName) == CosmosConstraint.ReadOnly;
        }
    }
}

/*
 * Reads the antispam on/off state, and whether the user may change it, from CosmosApi settings
 * whose names the caller supplies.
 */
using JalviBex.Api;

namespace EmailScanningSettingsUI
{
    internal class AntispamEnabledStateProvider : IAntispamEnabledStateProvider
    {
        private readonly CosmosApi _cosmosApi;
        private readonly string _antispamStatusSettingName;
        private readonly string _antispamEnabledSettingName;
        
        public AntispamEnabledStateProvider(
            CosmosApi cosmosApi, 
            string antispamStatusSettingName, 
            string antispamEnabledSettingName)
        {
            _cosmosApi = cosmosApi;
            _antispamStatusSettingName = antispamStatusSettingName;
            _antispamEnabledSettingName = antispamEnabledSettingName;
        }
        
        public bool GetAntispamEnabledState()
        {
            // A missing status setting reads as disabled, because the GetBool extension turns a
            // not-found error into the false default.
            return _cosmosApi.GetBool(_antispamStatusSettingName, defaultValue: false);
        }

        public bool IsAntispamEnabledStateReadOnly()
        {
            // Only the Locked constraint makes the state read-only; any other constraint value
            // leaves it editable.
            return _cosmosApi.GetConstraints(_antispamEnabledSettingName) == CosmosConstraint.Locked;
        }
    }
}

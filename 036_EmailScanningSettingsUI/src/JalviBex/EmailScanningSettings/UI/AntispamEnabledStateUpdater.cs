/*
 * Writes the antispam enabled flag through CosmosApi; AntispamEnabledStateProvider checks its
 * read-only constraint on this same setting name.
 */
using JalviBex.Api;
using JetBrains.Annotations;

namespace JalviBex.EmailScanningSettings.UI
{
    [UsedImplicitly]
    internal class AntispamEnabledStateUpdater : IAntispamEnabledStateUpdater
    {
        private readonly CosmosApi _cosmosApi;
        private readonly string _antispamEnabledSettingName;

        public AntispamEnabledStateUpdater(CosmosApi cosmosApi, string antispamEnabledSettingName)
        {
            _cosmosApi = cosmosApi;
            _antispamEnabledSettingName = antispamEnabledSettingName;
        }

        public void SetAntispamEnabledState(bool isEnabled)
        {
            // Any exception from SetBool reaches the caller, since nothing here catches it.
            _cosmosApi.SetBool(_antispamEnabledSettingName, isEnabled);
        }
    }
}

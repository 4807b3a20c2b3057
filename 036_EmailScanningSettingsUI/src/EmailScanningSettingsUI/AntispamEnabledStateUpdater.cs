/*
 * Writes the antispam enabled flag to a CosmosApi setting, using a CosmosApi obtained from the
 * supplied factory instead of a shared instance.
 */
using System;
using JalviBex.Api;

namespace EmailScanningSettingsUI
{
    internal class AntispamEnabledStateUpdater : IAntispamEnabledStateUpdater
    {
        private readonly Func<CosmosApi> _createElevatedCosmosApi;
        private readonly SpApi _spApi;
        private readonly string _antispamEnabledSettingName;

        public AntispamEnabledStateUpdater(
            Func<CosmosApi> createElevatedCosmosApi, 
            SpApi spApi, 
            string antispamEnabledSettingName)
        {
            _createElevatedCosmosApi = createElevatedCosmosApi;
            _spApi = spApi;
            _antispamEnabledSettingName = antispamEnabledSettingName;
        }

        public void SetAntispamEnabledState(bool isEnabled)
        {
            // A new elevated instance is created for each write and disposed as soon as the value
            // is set, so none stays open between calls.
            using (var cosmosApi = _createElevatedCosmosApi())
            {
                cosmosApi.SetBool(_antispamEnabledSettingName, isEnabled);
            }
        }
    }
}

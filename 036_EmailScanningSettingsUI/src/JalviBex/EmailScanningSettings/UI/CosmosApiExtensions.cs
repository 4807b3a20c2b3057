/*
 * Adds getters to CosmosApi that return a default supplied by the caller when the setting does not
 * exist, instead of throwing.
 */
using System;
using JalviBex.Api;

namespace JalviBex.EmailScanningSettings.UI
{
    public static class CosmosApiExtensions
    {
        public static bool GetBool(this CosmosApi cosmosApi, string name, bool defaultValue)
        {
            return GetValueOrDefault(cosmosApi.GetBool, name, defaultValue);
        }

        public static string GetJson(this CosmosApi cosmosApi, string name, string defaultValue)
        {
            return GetValueOrDefault(cosmosApi.GetJson, name, defaultValue);
        }


        /// <summary>
        /// Calls the getter and turns two not-found cases into defaultValue: a CosmosException with
        /// NotFound and a SettingNotFoundException. Any other CosmosException is rethrown
        /// unchanged.
        /// </summary>
        private static T GetValueOrDefault<T>(Func<string, T> settingValueGetter, string name, T defaultValue)
        {
            try
            {
                return settingValueGetter(name);
            }
            catch (CosmosException ex)
            {
                if (ex.ErrorCode == CosmosErrorCode.NotFound)
                    return defaultValue;
                throw;
            }
            catch (SettingNotFoundException)
            {
                return defaultValue;
            }
        }
    }
}

/*
 * Adds default-value overloads to CosmosApi reads, returning the caller's default when the setting
 * does not exist.
 */
using System;
using JalviBex.Api;

namespace EmailScanningSettingsUI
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
        /// Both not-found forms, a CosmosException with the NotFound code and a
        /// SettingNotFoundException, yield defaultValue. Every other exception reaches the caller
        /// unchanged.
        /// </summary>
        private static T GetValueOrDefault<T>(Func<string, T> settingValueGetter, string name, T defaultValue)
        {
            try
            {
                return settingValueGetter(name);
            }
            catch (CosmosException e) when (e.ErrorCode == CosmosErrorCode.NotFound)
            {
                return defaultValue;
            }
            catch (SettingNotFoundException)
            {
                return defaultValue;
            }
        }
    }
}

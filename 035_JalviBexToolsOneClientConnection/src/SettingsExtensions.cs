/*
 * Wraps ISettings.GetValue so that any exception, including a null settings object, gives false
 * and default(T) instead of propagating.
 */
using JalviBex.Api;

namespace JalviBex.Tools.OneClient.ConnectionChecker
{
    static class SettingsExtensions
    {
        public static bool TryGetValue<T>(
            this ISettings settings,
            string settingName,
            out T result)
        {
            try
            {
                result = settings.GetValue<T>(settingName);
                return true;
            }
            catch
            {
            }

            result = default(T);
            return false;
        }
    }
}

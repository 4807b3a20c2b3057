/*
 * An unsubscribe helper that ignores unreachable storage and settings that no longer exist; any
 * other exception still propagates.
 */
using JalviBex.Api;
using NLog;

namespace JalviBex.UI.Main.Corporate.ViewModel
{
    internal static class SettingsExtensions
    {
        public static void UnsubscribeIgnoreConnectionErrors(this ISettings settings, SubscriptionId subId)
        {
            try
            {
                settings.Unsubscribe(subId);
            }
            catch (SettingStorageUnreachableException)
            {
            }
            catch (SettingNotFoundException)
            {
            }
        }
    }
}

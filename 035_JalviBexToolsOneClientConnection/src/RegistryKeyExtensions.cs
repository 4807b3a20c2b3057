/*
 * Reads a typed registry value without throwing, either from an already open key or by opening a
 * hive's base key in the given view. A missing key or value, a value of another type, or any
 * exception yields false with default(T).
 */
using Microsoft.Win32;
using NLog.LayoutRenderers.Wrappers;

namespace JalviBex.Tools.OneClient.ConnectionChecker
{
    static class RegistryKeyExtensions
    {
        public static bool TryGetValue<T>(
            this RegistryKey view32,
            string subKey,
            string valueName,
            out T result)
        {
            try
            {
                using (RegistryKey key = view32?.OpenSubKey(subKey))
                {
                    // A type pattern, so the stored object must already be a T; for example, a
                    // DWORD stored as a boxed int does not match when T is long.
                    if (key?.GetValue(valueName) is T t)
                    {
                        result = t;
                        return true;
                    }
                }
            }
            catch
            {
            }

            result = default(T);
            return false;
        }

        public static bool TryGetValue<T>(
            this RegistryHive hive,
            string subKey,
            string valueName,
            out T result,
            RegistryView view = RegistryView.Default)
        {
            try
            {
                // The base key opened here is disposed once the lookup returns.
                using (RegistryKey view32 = RegistryKey.OpenBaseKey(hive, view))
                {
                    return TryGetValue(view32, subKey, valueName, out result);
                }
            }
            catch
            {
            }

            result = default(T);
            return false;
        }
    }
}

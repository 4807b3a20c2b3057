using System.Runtime.CompilerServices;
using JalviBex.Latebound;

namespace JalviBex.Tools.OneClient.ConnectionChecker
{
    static class LocalizationHelper
    {
        public static string GetLocalization(string key)
        {
            try
            {
                if (FindResource(key) is string localizedString)
                {
                    return localizedString;
                }
            }
            catch
            {
            }

            //key not found - return the marked key
            return string.Format("{0}{1}", '►', key);
        }

        /// <summary>
        /// Kept out of line so a failure to load the WPF resources comes inside the caller's try.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static object FindResource(string key) => Resources.FindResource(null, key);
    }
}

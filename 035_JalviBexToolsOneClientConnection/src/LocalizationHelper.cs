using JalviBex.Latebound;

namespace JalviBex.Tools.OneClient.ConnectionChecker
{
    static class LocalizationHelper
    {
        public static string GetLocalization(string key)
        {
            try
            {
                if (Resources.FindResource(null, key) is string localizedString)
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
    }
}

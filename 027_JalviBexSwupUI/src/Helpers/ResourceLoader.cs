/*
 * Reads strings from the current WPF application's resources; a missing key and a non-string
 * resource both return false with a null result.
 */
using System.Windows;

namespace JalviBex.SwupUI.Helpers
{
    internal class ResourceLoader : IResourceLoader
    {
        public bool TryLoadString(string resourceId, out string result)
        {
            if (Application.Current.TryFindResource(resourceId) is string resource)
            {
                result = resource;
                return true;
            }
            result = null;
            return false;
        }
    }
}

/*
 * Looks up localized strings among the resources of the WPF application.
 */
using System.Windows;
using JetBrains.Annotations;

namespace JalviBex.EmailScanningSettings.UI
{
    [UsedImplicitly]
    internal class ResourceLoader : IResourceLoader
    {
        public bool TryLoadString(string resourceId, out string result)
        {
            // A resource that exists but is not a string counts as not found.
            if (Application.Current.TryFindResource(resourceId) is string s)
            {
                result = s;
                return true;
            }

            result = null;
            return false;
        }
    }
}

/*
 * Returns the resource string, or the id prefixed with "►" when the lookup fails, so "Foo" becomes
 * "►Foo".
 */
using JetBrains.Annotations;

namespace JalviBex.EmailScanningSettings.UI
{
    internal static class ResourceLoaderExtensions
    {
        [UsedImplicitly]
        public static string LoadString(this IResourceLoader resourceLoader, string resourceId)
        {
            return resourceLoader.TryLoadString(resourceId, out string result) ? result : $"►{resourceId}";
        }
    }
}

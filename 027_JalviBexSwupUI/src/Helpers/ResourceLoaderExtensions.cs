/*
 * Loads a string, falling back to the id prefixed with a marker character, so a missing resource
 * shows up as visible text instead of null.
 */
namespace JalviBex.SwupUI.Helpers
{
    internal static class ResourceLoaderExtensions
    {
        public static string LoadString(this IResourceLoader resourceLoader, string resourceId)
        {
            if (resourceLoader.TryLoadString(resourceId, out var resource))
            {
                return resource;
            }
            return $"►{resourceId}";
        }
    }
}

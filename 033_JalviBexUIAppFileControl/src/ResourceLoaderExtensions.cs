/*
 * Loads a localized string; a missing resource falls back to its id prefixed with "►", so "Title"
 * appears as "►Title" instead of empty text.
 */
using System.Diagnostics.CodeAnalysis;

namespace JalviBex.UI.AppFileControl
{
    [ExcludeFromCodeCoverage]
    static class ResourceLoaderExtensions
    {
        public static string LoadString(this IResourceLoader resourceLoader, string resourceId)
        {
            if (resourceLoader.TryLoadString(resourceId, out var value))
            {
                return value;
            }
            else
            {
                return "►" + resourceId;
            }
        }
    }
}

/*
 * Reads application resources directly by id, with the same marker-prefixed fallback as
 * ResourceLoaderExtensions.
 */
using System.Windows;

namespace JalviBex.SwupUI.Helpers
{
    internal static class ResourcesHelper
    {
        public static string LoadString(this string id)
        {
            return Application.Current.TryFindResource(id) as string ?? $"►{id}";
        }
    }
}

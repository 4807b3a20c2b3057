/*
 * Looks up a string resource by its id. The returned bool says whether the lookup worked, and the
 * text comes back in the out parameter.
 */
namespace JalviBex.EmailScanningSettings.UI
{
    public interface IResourceLoader
    {
        bool TryLoadString(string resourceId, out string result);
    }
}

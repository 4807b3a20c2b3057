/*
 * Looks up localized strings by id, reporting through a bool whether one was found.
 */
namespace JalviBex.SwupUI.Helpers
{
    public interface IResourceLoader
    {
        bool TryLoadString(string resourceId, out string result);
    }
}

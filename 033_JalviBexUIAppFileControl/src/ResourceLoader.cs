using System.Windows;

namespace JalviBex.UI.AppFileControl
{
    internal interface IResourceLoader
    {
        bool TryLoadString(string resourceId, out string value);

        bool LoadActivationFlag(string resourceId);
    }

    /// <summary>
    /// Reads the application resources (the latebound strings merged in App.xaml).
    /// </summary>
    internal class ResourceLoader : IResourceLoader
    {
        public bool TryLoadString(string resourceId, out string value)
        {
            // Non-string resources count as not found.
            if (Application.Current.TryFindResource(resourceId) is string resource)
            {
                value = resource;
                return true;
            }
            value = null;
            return false;
        }

        /// <summary>
        /// A missing or non-boolean resource means not activated.
        /// </summary>
        public bool LoadActivationFlag(string resourceId)
        {
            return Application.Current.TryFindResource(resourceId) as bool? ?? false;
        }
    }
}

/*
 * Resource lookup helpers shared by the status entries, all going through the resources of the
 * current WPF Application.
 */
using System.Windows;

namespace JalviBex.UI.Main.Corporate.ViewModel.Status
{
	public abstract class StatusInfoBase : StatusInfo
    {
        protected static FrameworkElement AquireImage(StatusImage image) { return GetResource(image) as FrameworkElement; }

        protected static string AquireMessage(string resourceKey) { return GetResource(resourceKey) as string; }

		protected static object GetResource(object resourceKey)
        {
            var app = Application.Current;
            // Returns null when there is no current Application or no resource with the key; the
            // as casts in the callers also give null for a resource of another type.
            return app == null ? null : app.TryFindResource(resourceKey);
        }

        /// <summary>
        /// The enum value itself is the resource key, so each MessageId value needs a matching
        /// FrameworkElement resource.
        /// </summary>
        protected static FrameworkElement GetMessage(System.Enum resourceKey)
        {
            var app = Application.Current;
            return app == null ? null : app.TryFindResource(resourceKey) as FrameworkElement;
        }
    }
}

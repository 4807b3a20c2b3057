using JalviBex.Tools;

namespace JalviBex.UI.AppFileControl.Helpers
{
    internal interface IUriLauncher
    {
        void Launch(string uri);
    }

    /// <summary>
    /// Opens the address in the default browser.
    /// </summary>
    internal class UriLauncher : IUriLauncher
    {
        public void Launch(string uri)
        {
            ExplorerShell.LaunchUrl(uri);
        }
    }
}

namespace JalviBex.UI.Settings.Model
{
    /// <summary>
    /// A browser found under StartMenuInternet: the command that starts it, null when none was found.
    /// </summary>
    public class BrowserInfo
    {
        public string Path { get; set; }
    }
}

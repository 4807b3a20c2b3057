namespace JalviBex.SwupUI.Model
{
    /// <summary>
    /// Keeps track of the download info of an update. This download info should tell us
    /// how the update is downloaded.
    /// </summary>
    internal class DownloadInfo
    {
        /// <summary>
        /// Gets or sets the method how the update is downloaded.
        /// </summary>
        public string Method { get; set; } = string.Empty;
    }

    /// <summary>
    /// Provides methods that should extend <see cref="DownloadInfo"/> functionality.
    /// </summary>
    internal static class DownloadInfoExtensions
    {
        /// <summary>
        /// Determines whether passed update item could be installed via SWUP.
        /// </summary>
        /// <param name="info">An instance of <see cref="DownloadInfo"/>.</param>
        /// <returns>A value indicating whether installation is possible.</returns>
        public static bool CanInstall(this DownloadInfo info)
        {
            // Case-sensitive exact match on the two installable methods; an empty or unknown
            // method, or any other casing, is not installable. A null info throws.
            return info.Method == "automatic" || info.Method == "wsus_installation";
        }
    }
}

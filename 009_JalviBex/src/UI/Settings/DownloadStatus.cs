namespace JalviBex.UI.Settings
{
    /// <summary>
    /// Status of a downloaded package (windows.guts2.packages); the members of the older Settings/UI copy.
    /// </summary>
    public enum DownloadStatus
    {
        NotInstalled,
        Installed,
        WillTryAgain,
        Failed,
        Processing,
        Canceled,
        Deleted,
        WaitingRestart,
        Corrupted = 10,
        NotSupported = 20,
        Unknown = 99
    }
}

namespace JalviBex.UI.SoftwareUpdater.BlockingProcesses
{
    /// <summary>
    /// Values are returned as the dialog's process exit code, so existing numbers must not change.
    /// </summary>
    public enum ExitCode
    {
        ///Continue
        Continue = 0,

        ///Cancel
        Cancel = 1,

        ///already opened
        AlreadyOpened = 2,

        ///Elevation
        Elevation = 3,

        /// this User will not be able to see the window
        UserCannotSeeWindowDueToNotificationPolicy = 4,

        /// cancel was pressed
        CancelButton = 5,
    }
}

namespace JalviBex.Api
{
    /// <summary>
    /// State of the update agent application, as the native ProgressStatus carries it.
    /// </summary>
    public enum AuaAppStatus
    {
    }

    /// <summary>
    /// What the agent is doing, as the native ProgressStatus carries it.
    /// </summary>
    public enum AuaCommunicationStatus
    {
        IN_PROGRESS = 1,
        STILL_IN_PROGRESS = 2,
        STILL_IN_PROGRESS_BACKGROUND = 3,
        SuspendedInternal = 4,
        SuspendedSystem = 5,
        Checking = 6,
        DownloadingPrimary = 7,
        DownloadingPrimaryFinish = 8
    }

    /// <summary>
    /// Why a communication failed; shares its place in ProgressStatus with the suspended reason.
    /// </summary>
    public enum AuaCommunicationFailureReason
    {
    }

    public enum AuaCommunicationSuspendedReason
    {
    }
}

namespace JalviBex.SDS.Banking
{
    /// <summary>
    /// Taskbar state as ABM_GETSTATE reports it; FSNPCS_ENABLED is the auto-hide state, for which
    /// the banking frame leaves one unit free on the taskbar edge.
    /// </summary>
    public enum NotificationPositionChangedState : uint
    {
        FSNPCS_ENABLED = 1
    }
}

namespace JalviBex.Sp.Api
{
    /// <summary>
    /// The numbers are the native command ids and must not change. Each comment names the struct
    /// the data pointer must point to. CancelTask takes a bare UInt32 task id instead.
    /// </summary>
    public enum FsSpCtrlId : uint
    {
        //
        // Scan related
        //
        LaunchNewTask = 0, // data type = FsSpLaunchTaskParams

        SetOasCallback1 = 1, // Keep for legacy compliancy

        //
        // SP Configuration
        //
        ModifySpSettings = 2, // data type = FsSpCmdModifySpSettings
        ChangeSettingsSubscription = 3, // data type = FsSpCmdChangeSettingsSubscription
        SetSettingsChangedCallback = 4, // data type = FsSpCmdSettingsChangedCallbacks
        QueryInformation = 5, // data type = FsSpCmdQueryInformation
        CancelTask = 6, // data type = UInt32 (task ID)
        PropagateCustomEvent = 7, // data type = FsSpCmdPropagateCustomEvent

        SetOasCallback2 = 8, // data type = FsSpCmdSetOasCallbacks

        QueryUpdateInformation = 9 // data type = FsSpCmdQueryUpdateInformation
    }
}

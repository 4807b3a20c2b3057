namespace JalviBex.TurnOff
{
    public enum TurnOffApi_Status
    {
        Unknown = 0,
        Off,
        On,
        TurningOff,
        TurningOn
    }

    public enum TurnOffApi_Action
    {
        Unknown = 0,
        Protection,
        Firewall,
        DeepGuard,
        RealtimeScanning
    }

    /// <summary>
    /// Only Success and AlreadyOff count as the feature being off; every other value is treated as
    /// failure.
    /// </summary>
    public enum TurnOffApi_Error
    {
        Success = 0,
        AlreadyOff,
        NoScheduler,
        InvalidPassword,
        InvalidParameters,
        InternalError
    }
}

using System;

namespace JalviBex.Api
{
    /// <summary>
    /// Values must match the native library's numbering in order, starting at 0.
    /// </summary>
    public enum IpcErrorCode : uint
    {
        Success = 0,
        Failed,
        Cancelled,
        InvalidParameter,
        AlreadyRegistered,
        AccessDenied,
        NoSuchChannel,
        Timeout,
        TooMuchData
    };

    public enum IpcChannelOwner : uint
    {
        /// <summary>
        /// Administrator
        /// </summary>
        Administrator = 0,

        /// <summary>
        /// Network service
        /// </summary>
        NetworkService = 1,

        /// <summary>
        /// Current user
        /// </summary>
        User = 2,

        Callback = 3
    };

    /// <summary>
    /// Flags can be combined, for example Administrators | CurrentUser = 5, to allow several groups
    /// to connect.
    /// </summary>
    [Flags]
    public enum IpcServerAccess : uint
    {
        Administrators = /*0x00000001*/ 1,
        NetworkService = /*0x00000002*/ 2,
        CurrentUser = /*0x00000004*/ 4,
        Users = /*0x00000008*/ 8,
        AppContainer = /*0x00000010*/ 16,
        LowIntegrityMode = /*0x00000020*/ 32,
        Everyone = /*0x00000040*/ 64,
        LocalService = /*0x00000080*/ 128
    };
}

namespace JalviBex.Api
{
    /// <summary>Error defines the possible error codes returned by the API </summary>
    public enum ClientAuthError
    {
        /// <summary>
        /// Values must match the native library's numeric codes, since they are returned across the
        /// interop boundary as is.
        /// </summary>
        Success = 0,
        GenericError = 1,
        InvalidParameters = 2,
        ServiceUnavailable = 3,
        ServiceOffline = 4,
        TokenPending = 5,
        AccountNotFound = 6,
        AccountLocked = 7,
        AccessDenied = 8,
    }
}

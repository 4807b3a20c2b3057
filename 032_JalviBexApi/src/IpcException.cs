using System;

namespace JalviBex.Api
{
    /// <summary>
    /// IPC client/server exception<br/>
    /// Contains an error code and can carry inner exception
    /// </summary>
    public class IpcException : Exception
    {
        /// <summary>
        /// Constructs an exception object without inner exception where error is known
        /// </summary>
        /// <param name="errorCode">IPC error code</param>
        public IpcException(IpcErrorCode errorCode) : base($"Error: {errorCode}")
        {
            // The code is kept as a property so callers can branch on it without parsing the
            // message text.
            this.ErrorCode = errorCode;
        }

        /// <summary>
        /// Constructs an exception object with inner exception
        /// </summary>
        /// <param name="errorCode">IPC error code</param>
        /// <param name="inner">Inner exception</param>
        public IpcException(IpcErrorCode errorCode, Exception inner) : base($"IPC error: {errorCode}", inner)
        {
            this.ErrorCode = errorCode;
        }

        /// <summary>
        /// IPC error code
        /// </summary>
        public IpcErrorCode ErrorCode { get; private set; }
    }
}

using System;

namespace JalviBex.Api
{
    /// <summary>
    /// A settings-store failure that has no more specific setting exception; carries the code.
    /// </summary>
    public class CosmosException : Exception
    {
        public CosmosException(CosmosErrorCode errorCode, string message, Exception inner = null)
            : base(message, inner)
        {
            ErrorCode = errorCode;
        }

        public CosmosErrorCode ErrorCode { get; }
    }
}

/*
 * Exception that carries the native status code that caused it, optionally wrapping an inner
 * exception. The message embeds the code's enum name.
 */
using System;

namespace JalviBex.Api
{
    public class SpApiException : Exception
    {
        public SpApiException(SpApiStatus code)
            : base($"SP API status: {code}")
        {
            StatusCode = code;
        }

        public SpApiException(SpApiStatus code, Exception inner)
            : base($"AP API status: {code}", inner)
        {
            StatusCode = code;
        }

        public SpApiStatus StatusCode { get; private set; }
    }
}

using System;

namespace JalviBex.Api
{
    /// <summary>
    /// Raised for a failed event store call; Error carries the store's result code.
    /// </summary>
    public class EventException : Exception
    {
        public EventException(EventError error, string message)
            : base(message)
        {
            Error = error;
        }

        public EventException(EventError error, string message, Exception inner)
            : base(message, inner)
        {
            Error = error;
        }

        public EventError Error { get; private set; }
    }
}

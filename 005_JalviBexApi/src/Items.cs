/*
 * Event-argument classes and delegate signatures for callbacks that report a fetched reinstall key
 * or a finished operation, each carrying an error code.
 */
using System;

namespace JalviBex.Api
{
    public class KeyGetEventArgs
    {
        /// <summary>
        /// Internal setters let only this assembly fill these values; subscribers can just read
        /// them.
        /// </summary>
        public string ReinstallKey { get; internal set; }
        public OneClientErrorCode Error { get; internal set; }
    }

    public class OperationCompleteEventArgs
    {
        public MessageType Type { get; set; }
        public OneClientErrorCode Error { get; set; }
    }

    public delegate void KeyGetEvent(KeyGetEventArgs e);

    public delegate void OperationCompleteEvent(OperationCompleteEventArgs e);
}

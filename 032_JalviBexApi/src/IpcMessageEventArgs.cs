using System;

namespace JalviBex.Api
{
    /// <summary>
    /// Passed to the server's handler once for each incoming message.
    /// </summary>
    public class IpcMessageEventArgs : EventArgs
    {
        /// <summary>
        /// Type of IPC message sent by the client
        /// </summary>
        public Int32 MessageType { get; internal set; }

        /// <summary>
        /// Data payload sent by the client, can be null
        /// </summary>
        public byte[] MessageData { get; internal set; }

        /// <summary>
        /// Information on the sender of the message
        /// </summary>
        public IpcSender Sender { get; internal set; }
    }
}

namespace JalviBex.Api
{
    /// <summary>
    /// Response sent to the IPC client after message handling at the server side
    /// </summary>
    public struct IpcResponse
    {
        /// <summary>
        /// Numeric result of handling the message, interpretation defined by the application
        /// </summary>
        public uint Result { get; set; }

        /// <summary>
        /// Response Data
        /// </summary>
        public byte[] Data { get; set; }
    }
}

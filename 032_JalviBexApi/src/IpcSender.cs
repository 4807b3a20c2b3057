namespace JalviBex.Api
{
    /// <summary>
    /// Information about the sender of the IPC message
    /// </summary>
    public class IpcSender
    {
        /// <summary>
        /// Target process ID
        /// </summary>
        public uint ProcessId { get; internal set; }

        /// <summary>
        /// Sender's channel name
        /// </summary>
        public string ChannelName { get; internal set; }

        /// <summary>
        /// True if client is an administrator, false otherwise
        /// </summary>
        public bool IsAdministrator { get; internal set; }

        /// <summary>
        /// True if the caller is running under the same user as the server, otherwise false
        /// </summary>
        public bool IsCurrentUser { get; internal set; }
    }
}

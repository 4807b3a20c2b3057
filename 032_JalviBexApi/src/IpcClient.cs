using System;
using System.Runtime.InteropServices;
using JalviBex.OneClient;
using Microsoft.Win32.SafeHandles;
using System.Threading;
using System.Threading.Tasks;


namespace JalviBex.Api
{
    /// <summary>
    /// IPC Client
    /// </summary>
    public sealed class IpcClient : IDisposable
    {
        private readonly IpcDll _ipcDll;
        private readonly string _channelName;
        private readonly IpcChannelOwner _channelOwner;

        /// <summary>
        /// Instantiates an IPC client object
        /// </summary>
        /// <param name="channelName">IPC channel name to use; the server is owned by the administrator</param>
        public IpcClient(string channelName) : this(channelName, IpcChannelOwner.Administrator)
        {
        }

        /// <summary>
        /// Instantiates an IPC client object
        /// </summary>
        /// <param name="channelName">IPC channel name to use</param>
        /// <param name="owner">IPC server owner</param>
        public IpcClient(string channelName, IpcChannelOwner owner)
        {
            if (channelName == null)
            {
                throw new ArgumentNullException("channelName", "Channel name cannot be null.");
            }

            if (channelName.Length == 0)
            {
                throw new ArgumentOutOfRangeException("channelName", "Channel name cannot be empty.");
            }

            _channelName = channelName;
            _channelOwner = owner;
            _ipcDll = new IpcDll();
        }

        public void Dispose()
        {
            // Disposing the client unloads its own native library instance; the client must not be
            // used afterwards.
            _ipcDll?.Dispose();
        }

        /// <summary>
        /// Check whether the target IPC server is running
        /// </summary>
        public bool IsServerRunning
        {
            get { return _ipcDll.IsServerRunning(Resolvers.CurrentNamespace, _channelName, _channelOwner); }
        }

        /// <summary>
        /// Send a synchronous message to the IPC server
        /// </summary>
        /// <param name="messageType">Type of message to send, the client and server must agree on what the values stand for</param>
        /// <param name="message">Data payload to send as part of the request, null permitted</param>
        /// <param name="timeout">Timeout, after which the send will fail with a <see cref="TimeoutException"/></param>
        public Task<IpcResponse> SendMessageAsync(Int32 messageType, byte[] message, TimeSpan timeout)
        {
            return SendMessageAsync(messageType, message, false, timeout, CancellationToken.None);
        }

        /// <summary>
        /// Send a synchronous message to the IPC server
        /// </summary>
        /// <param name="messageType">Type of message to send, the client and server must agree on what the values stand for</param>
        /// <param name="message">Data payload to send as part of the request, null permitted</param>
        /// <param name="allowImpersonation">Permit or deny impersonation</param>
        /// <param name="timeout">Timeout, after which the send will fail with a <see cref="TimeoutException"/></param>
        /// <param name="token">Cancellation token which can be used to cancel the operation before it completes</param>
        /// <param name="localServer">Local listening IPC server object of the caller for socket reuse, optional</param>
        public Task<IpcResponse> SendMessageAsync(Int32 messageType, byte[] message, bool allowImpersonation, TimeSpan timeout, CancellationToken token, IpcServer localServer = null)
        {
            // The native Send blocks until reply, timeout or cancellation, so it runs on a pool
            // thread to keep the caller free.
            return Task.Run(() =>
            {
                bool taken = false;
                // The token's wait handle is passed to native code as a raw handle, so it is
                // ref-counted here to keep it from being closed while Send is still using it.
                SafeWaitHandle hWait = token.WaitHandle.SafeWaitHandle;
                try
                {
                    // taken is set only if the ref count was added; the finally block releases
                    // only in that case, so a failed AddRef never leads to an unmatched release.
                    hWait.DangerousAddRef(ref taken);
                    // StructSize lets the native side check which layout of SendOptions it was
                    // given; it must be recomputed from the struct, never hard-coded.
                    IpcDll.SendOptions options = new IpcDll.SendOptions
                    {
                        StructSize = new IntPtr(Marshal.SizeOf(typeof(IpcDll.SendOptions))),
                        AllowImpersonation = allowImpersonation,
                        Timeout = (UInt32)timeout.TotalMilliseconds,
                        ServerInfo = localServer != null ? localServer.ServerHandle : IntPtr.Zero,
                        StopEvent = hWait.DangerousGetHandle(),
                        PostMessage = false
                    };
                    var result = InternalSend(messageType, message, options);
                    // InternalSend returns null only for posted messages, and this path always
                    // sets PostMessage to false, so Value is present here.
                    return result.Value;
                }
                finally
                {
                    if (taken)
                    {
                        hWait.DangerousRelease();
                    }
                }
            });
        }

        /// <summary>
        /// Send an asynchronous message to the IPC server
        /// </summary>
        /// <param name="messageType">Type of message to send, the client and server must agree on what the values stand for</param>
        /// <param name="message">Data payload to send as part of the request, null permitted</param>
        /// <param name="allowImpersonation">Permit or deny impersonation</param>
        /// <param name="localServer">Local listening IPC server object of the caller for socket reuse, optional</param>
        public void PostMessage(Int32 messageType, byte[] message, bool allowImpersonation = false, IpcServer localServer = null)
        {
            // A posted message has no reply, so no timeout, no stop event and no message object
            // are used.
            IpcDll.SendOptions options = new IpcDll.SendOptions
            {
                StructSize = new IntPtr(Marshal.SizeOf(typeof(IpcDll.SendOptions))),
                AllowImpersonation = allowImpersonation,
                Timeout = 0,
                ServerInfo = localServer != null ? localServer.ServerHandle : IntPtr.Zero,
                StopEvent = IntPtr.Zero,
                PostMessage = true
            };

            InternalSend(messageType, message, options);
        }

        /// <summary>
        /// Returns null for posted messages and a response otherwise. Native errors are turned into
        /// exceptions by CheckErrorCode, and the message object is always deleted, even on failure.
        /// </summary>
        private IpcResponse? InternalSend(Int32 messageType, byte[] message, IpcDll.SendOptions options)
        {
            IpcResponse response;
            IntPtr ipcMessage = IntPtr.Zero;
            try
            {
                // A message object to receive the reply is only created when a reply is expected;
                // posting passes a zero pointer.
                if (!options.PostMessage)
                {
                    ipcMessage = _ipcDll.CreateMessage();
                }

                // A null payload is sent with a size of zero.
                IpcDll.CheckErrorCode(_ipcDll.Send(Resolvers.CurrentNamespace, _channelName, _channelOwner, messageType,
                    message, new IntPtr(message?.Length ?? 0), ipcMessage, ref options));

                //Only for posted messages
                if (options.PostMessage)
                {
                    return null;
                }

                // Data starts as an empty array so callers never see null when the server sent no
                // payload.
                response = new IpcResponse()
                {
                    Result = _ipcDll.MessageGetReturnCode(ipcMessage),
                    Data = new byte[0]
                };

                IntPtr resultSize = IntPtr.Zero;
                IntPtr resultData = _ipcDll.MessageGetResponse(ipcMessage, out resultSize);
                // Both a non-zero pointer and a non-zero size are required before copying; for
                // example a size of 12 copies 12 bytes out of native memory before the message is
                // deleted below.
                if (resultData != IntPtr.Zero && resultSize != IntPtr.Zero)
                {
                    response.Data = new byte[resultSize.ToInt32()];
                    Marshal.Copy(resultData, response.Data, 0, response.Data.Length);
                }
                
                return response;
            }
            finally
            {
                // Deleting in finally frees the native message even when Send throws, for example
                // on timeout.
                if (ipcMessage != IntPtr.Zero)
                {
                    _ipcDll.DeleteMessage(ipcMessage);
                }
            }
        }

    }
}

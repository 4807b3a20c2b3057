using System;
using System.Runtime.InteropServices;
using JalviBex.OneClient;

namespace JalviBex.Api
{
    /// <summary>
    /// Listening IPC server
    /// </summary>
    public sealed class IpcServer : IDisposable
    {
        /// <summary>
        /// Delegate called upon receipt of a message in the server thread (not the main thread)
        /// </summary>
        /// <param name="sender">IpcServer object, useful if this object is shared between callbacks</param>
        /// <param name="args">IPC message details</param>
        public delegate IpcResponse MessageHandler(object sender, IpcMessageEventArgs args);

        /// <summary>
        /// Instantiates an IPC server
        /// </summary>
        /// <param name="channelName">IPC channel name</param>
        /// <param name="access">Access control to channel</param>
        /// <param name="handler">Callback for incoming messages</param>
        public IpcServer(string channelName, IpcServerAccess access, MessageHandler handler)
        {
            _started = false;
            _disposed = false;

            _channelName = channelName;
            _access = access;
            // A null handler is rejected at construction because every incoming message is passed
            // to it.
            _handler = handler ?? throw new ArgumentNullException("handler", "Handler cannot be null");
            _dll = new IpcDll();
        }

        public void Dispose()
        {
            // The disposed flag is set under the lock so that only the first Dispose call stops
            // the server and unloads the library.
            lock (_lock)
            {
                if (_disposed)
                {
                    return;
                }
                _disposed = true;
            }

            // The server is stopped before the library is unloaded so native code never calls back
            // into unloaded code.
            InternalStop();

            _dll?.Dispose();
        }

        /// <summary>
        /// Returns true if the IPC server is currently listening
        /// </summary>
        public bool IsRunning { get { lock (_lock) { CheckDisposed(); return _started; } } }

        /// <summary>
        /// Starts the IPC server and listens to incoming connections
        /// </summary>
        public void Start()
        {
            lock (_lock)
            {
                CheckDisposed();

                if (_started)
                {
                    return;
                }

                // The callback delegate is stored in a field so it is not garbage collected while
                // native code holds a pointer to it.
                _currentCallback = ServerCallback;
                // An empty channel name is passed to native code as null.
                IpcDll.CheckErrorCode(_dll.RunServer(out _serverHandle, Resolvers.CurrentNamespace, 
                    String.IsNullOrEmpty(_channelName) ? null : _channelName, _access, _currentCallback, IntPtr.Zero, IntPtr.Zero));
                // The server counts as started only when a non-zero handle comes back, even if the
                // call reported success.
                _started = _serverHandle != IntPtr.Zero;
            }
        }

        /// <summary>
        /// Stops IPC server
        /// </summary>
        public void Stop()
        {
            lock (_lock)
            {
                CheckDisposed();
                InternalStop();
            }
        }

        internal IntPtr ServerHandle { get { lock (_lock) { return _serverHandle; } } }

        private void InternalStop()
        {
            // The lock is re-entrant, so calling this from Stop while already holding it is
            // allowed.
            lock (_lock)
            {
                if (!_started)
                {
                    return;
                }

                // If StopServer fails, an exception is thrown before the state is cleared, so the
                // server still counts as running.
                IpcDll.CheckErrorCode(_dll.StopServer(_serverHandle));

                // !!! DO NOT do IPC callbacks after stopping server,
                // 1) dll can be unloaded at app shutdown --> crash
                // 2) JIT debugging shows strange error, like you want to debug everything
                // 3) callback itself won't work anymore as native handle is gone
                _currentCallback = null;
                _serverHandle = IntPtr.Zero;
                _started = false;
            }
        }

        private void CheckDisposed()
        {
            lock (_lock)
            {
                if (_disposed)
                {
                    throw new ObjectDisposedException($"IPC channel '{_channelName}'");
                }
            }
        }

        /// <summary>
        /// Runs on a native server thread; the sender details are read from the native message
        /// while it is still valid.
        /// </summary>
        private uint ServerCallback(Int32 messageType, byte[] data, IntPtr dataSize, IntPtr message, IntPtr context)
        {
            IpcMessageEventArgs args = new IpcMessageEventArgs
            {
                MessageType = messageType,
                MessageData = data,
                Sender = new IpcSender()
                {
                    ProcessId = _dll.MessageGetClientProcessId(message),
                    ChannelName = Marshal.PtrToStringAnsi(_dll.MessageGetSenderChannel(message)),
                    IsAdministrator = _dll.MessageIsClientAdmin(message) != 0,
                    IsCurrentUser = _dll.MessageIsClientCurrentUser(message) != 0
                }
            };

            IpcResponse response;
            try
            {
                response = _handler(this, args);
            }
            catch (Exception ex)
            {
                // Exceptions must not propagate into native code; report them as the result code.
                return unchecked((uint)Marshal.GetHRForException(ex));
            }
            // A response is only set when there is data; an empty or null Data sends just the
            // result code.
            if (response.Data != null && response.Data.Length > 0)
            {
                _dll.MessageSetResponse(message, response.Data, new IntPtr(response.Data.Length));
            }

            return response.Result;
        }

        private readonly IpcDll _dll;

        private IntPtr _serverHandle;
        private readonly string _channelName;
        private readonly IpcServerAccess _access;
        private readonly MessageHandler _handler;
        private volatile bool _disposed;
        private volatile bool _started;
        private IpcDll.ServerCallback _currentCallback;

        private readonly object _lock = new object();
    }
}

using System;
using System.Threading;

namespace JalviBex.ScanWizard.ScanApiHandlers
{
    /// <summary>
    /// Receives the Scan API connection state through the callback handed to its constructor and
    /// lets the caller wait until the connection is up.
    /// </summary>
    public class ConnectionHandler : IDisposable
    {
        private readonly ManualResetEvent _connected = new ManualResetEvent(false);

        public void OnConnectionStateChanged(bool isConnected)
        {
            if (isConnected)
            {
                _connected.Set();
            }
            else
            {
                _connected.Reset();
            }
        }

        /// <summary>
        /// Returns whether the connection was up within the timeout.
        /// </summary>
        public bool WaitForConnection(TimeSpan timeout)
        {
            return _connected.WaitOne(timeout);
        }

        public void Dispose()
        {
            _connected.Dispose();
        }
    }
}

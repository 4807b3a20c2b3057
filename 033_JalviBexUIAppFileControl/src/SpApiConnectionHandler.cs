using System;
using System.Threading;

namespace JalviBex.UI.AppFileControl
{
    /// <summary>
    /// Receives the scanning platform's connection state from the quarantine API and lets the UI
    /// thread wait until it is connected.
    /// </summary>
    internal sealed class SpApiConnectionHandler : IDisposable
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

        public void WaitForConnection(TimeSpan timeout)
        {
            if (!_connected.WaitOne(timeout))
            {
                throw new TimeoutException("Not connected to the scanning platform in time");
            }
        }

        public void Dispose()
        {
            _connected.Dispose();
        }
    }
}

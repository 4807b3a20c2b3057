/*
 * Detects whether another process in the same namespace already runs the application, and lets
 * later instances wake the first one. Every instance opens one named auto-reset event; the
 * instance that created it registers a thread-pool wait on it, and a later instance calls
 * SendActivateRequest to signal it. The wait callback moves to the dispatcher captured at
 * construction and raises Activated there.
 */
using System;
using System.Threading;
using System.Windows.Threading;
using JalviBex.OneClient;
using NLog;

namespace JalviBex.Tools
{
    public sealed class SingleInstanceGuard : IDisposable
    {
        private static NLog.Logger _logger = LogManager.GetCurrentClassLogger();

        private readonly string _eventName;
        private readonly bool _isFirstInstance;

        private EventWaitHandle _event;
        private RegisteredWaitHandle _registeredHandle;

        public SingleInstanceGuard(string applicationId)
        {
            _logger.Info($"Initialize single instance guard for '{applicationId}' application in namespace '{Resolvers.CurrentNamespace}'.");            
            // The name combines the current namespace and the application id, so a different id or
            // namespace gets a separate event.
            _eventName = "JalviBex_SingleInstanceManagerEvent_" + Resolvers.CurrentNamespace + "_" + applicationId;
            _event = new EventWaitHandle(false, EventResetMode.AutoReset, _eventName, out _isFirstInstance);
            if (_isFirstInstance)
            {
                // executeOnlyOnce is false, so the wait repeats after each signal;
                // Dispatcher.CurrentDispatcher belongs to the constructing thread, and that
                // thread's dispatcher is the one that runs Activated.
                _registeredHandle = ThreadPool.RegisterWaitForSingleObject(_event, ActivateRequestHandler,
                    Dispatcher.CurrentDispatcher, Timeout.Infinite, false);
            }
        }

        public bool IsFirstInstance => _isFirstInstance;

        public bool SendActivateRequest()
        {
            if (!_isFirstInstance && (_event != null))
            {
                _logger.Info("Send activation request");
                return _event.Set();
            }

            return false;
        }

        public event EventHandler Activated;

        public void Dispose()
        {
            // Unregistering first stops callbacks before the event handle they wait on is closed.
            _registeredHandle?.Unregister(null);
            _registeredHandle = null;

            _event?.Close();
            _event = null;
        }

        private void ActivateRequestHandler(object state, bool timedOut)
        {
            _logger.Info("Activation request received.");
            // A thread-pool callback re-enters through Invoke on the dispatcher thread, where
            // CheckAccess is true and OnActivated runs.
            if (state is Dispatcher dispatcher && !dispatcher.CheckAccess())
            {
                // switch to UI thread
                dispatcher.Invoke(new WaitOrTimerCallback(ActivateRequestHandler), state, timedOut);
                return;
            }

            OnActivated();
        }

        private void OnActivated()
        {
            try
            {
                // Exceptions thrown by subscribers are logged, not passed back to the dispatcher.
                Activated?.Invoke(this, EventArgs.Empty);
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "Activation handler failure.");
            }
        }
    }
}

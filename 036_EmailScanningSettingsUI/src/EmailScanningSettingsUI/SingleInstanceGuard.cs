/*
 * Allows one running instance per named mutex and lets later instances ask the first one to
 * activate. The first instance owns the mutex and waits on a named auto-reset event on the thread
 * pool; a later instance opens that event and sets it. Each signal is marshalled onto the
 * dispatcher captured at construction and raised as Activated.
 */
using System;
using System.Threading;
using System.Windows.Threading;

namespace EmailScanningSettingsUI
{
    public class SingleInstanceGuard: IDisposable
    {
        private readonly Mutex _mutex;
        private readonly EventWaitHandle _event;
        private readonly bool _isFirstInstance;

        private readonly RegisteredWaitHandle _registeredHandle;

        private static string _mutexName = "JalviBex_SingleInstanceManagerMutex_29C203969FC141CBACA338E83E1DD652";
        private static string _eventName = "JalviBex_SingleInstanceManagerEvent_29C203969FC141CBACA338E83E1DD652";

        public SingleInstanceGuard()
        {
            // This requests initial ownership. The out flag is true only when this call created
            // the mutex, and that flag decides the role of this instance.
            _mutex = new Mutex(true, _mutexName, out _isFirstInstance);
            if (_isFirstInstance)
            {
                _event = new EventWaitHandle(false, EventResetMode.AutoReset, _eventName);
                // The infinite timeout, with executeOnlyOnce set to false, keeps the wait
                // registered, so every later signal is handled. The constructing thread's
                // dispatcher is passed as state.
                _registeredHandle = ThreadPool.RegisterWaitForSingleObject(_event, ActivateRequestHandler, Dispatcher.CurrentDispatcher, -1, false);
            }
            else
            {
                _event = EventWaitHandle.OpenExisting(_eventName);
            }
        }

        public bool IsFirstInstance => _isFirstInstance;

        public void SendActivateRequest()
        {
            if (_isFirstInstance || _event == null)
                return;

            _event.Set();
        }

        public event EventHandler Activated;

        public void Dispose()
        {
            _registeredHandle?.Unregister(null);
            _event?.Close();
            _mutex?.Close();
        }

        private void ActivateRequestHandler(object state, bool timedOut)
        {
            if (state is Dispatcher dispatcher)
            {
                if (!dispatcher.CheckAccess())
                {
                    dispatcher.Invoke(new WaitOrTimerCallback(ActivateRequestHandler), state, timedOut);
                    return;
                }
            }

            OnActivated();
        }

        private void OnActivated()
        {
            try
            {
                // Exceptions thrown by subscribers are swallowed here, so they never propagate
                // back into the dispatcher call.
                Activated?.Invoke(this, EventArgs.Empty);
            }
            catch (Exception)
            {
            }
        }
    }
}

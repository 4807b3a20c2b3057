/*
 * Turns native user-task notifications for one user SID in the current namespace into a .NET
 * event. Adding the first NewTask handler opens a native subscription, and removing the last
 * handler or disposing closes it. Native code passes UTF-8 JSON to SubscriptionCallback, which
 * deserializes it into a UserTaskList and raises it through RaiseOnNewTask, on the constructing
 * thread's dispatcher when one exists. A non-zero _callbackHandle marks an open subscription.
 */
using System;
using System.Threading;
using System.Security.Principal;

using NLog;
using Newtonsoft.Json;
using JalviBex.Tools;
using JalviBex.OneClient;
using System.Windows.Threading;

namespace JalviBex.Api
{
    public class UserTaskNotification : IDisposable
    {
        public event EventHandler<UserTaskEventsArgs> NewTask
        {
            add
            {
                _onNewTask += value;
                // Subscribe runs on every add but returns early once a handle exists, so only the
                // first handler opens the native subscription.
                Subscribe();
            }
            remove
            {
                if (_onNewTask != null)
                {
                    _onNewTask -= value;
                    // Unsubscribe only when the invocation list becomes empty, so any remaining
                    // handlers keep receiving tasks.
                    if (_onNewTask == null)
                    {
                        Unsubscribe();
                    }
                }
            }
        }

        public UserTaskNotification() : this(WindowsIdentity.GetCurrent().User)
        { }

        public UserTaskNotification(SecurityIdentifier sid) : this(sid.ToString())
        { }

        public UserTaskNotification(String sid)
        {
            _dll = new UserTasksDll();
            // Kept in a field so the delegate stays reachable for as long as native code may call
            // it.
            _apiCallback = new UserTasksDll.UserTaskSubscriptionCallback(SubscriptionCallback);

            _sid = sid;
            _namespace = Resolvers.CurrentNamespace;

            _callbackHandle = IntPtr.Zero;
            // Dispatcher.FromThread returns null when the constructing thread has no dispatcher,
            // and events are then raised on the native callback thread.
            _dispatcher = Dispatcher.FromThread(System.Threading.Thread.CurrentThread);
        }

        ~UserTaskNotification()
        {
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(Boolean disposing)
        {
            if (_dll != null)
            {
                // The subscription is closed on both paths, including the finalizer, but the
                // library object is disposed only on an explicit Dispose.
                Unsubscribe();
                if (disposing)
                {
                    _dll.Dispose();
                }
                _dll = null;
            }
        }

        private void SubscriptionCallback(IntPtr jsonData, UIntPtr jsonDataSize, IntPtr ctx)
        {
            try
            {
                String data = MarshalExtensions.PtrToStringUtf8(jsonData, (Int32)(UInt32)jsonDataSize);
                // Null or empty data is only logged as a warning, and no event is raised.
                if (!String.IsNullOrEmpty(data))
                {
                    UserTaskEventsArgs args = new UserTaskEventsArgs();
                    args.TaskList = JsonConvert.DeserializeObject<UserTaskList>(data);
                    RaiseOnNewTask(args);
                }
                else
                {
                    _logger.Warn(String.Format("Failed to deserialize data: length {0}", jsonDataSize));
                }

            }
            catch (Exception exception)
            {
                // Exceptions from decoding, from deserializing or from handlers run synchronously
                // here are logged and swallowed, so none reach the native caller.
                _logger.Error(exception, "Failed to deserialize notification");
            }
        }

        private void RaiseOnNewTask(UserTaskEventsArgs e)
        {
            if (_dispatcher != null && !_dispatcher.CheckAccess())
            {
                // Off the dispatcher thread, the method re-posts itself asynchronously. The
                // re-entered call then passes CheckAccess and invokes the handlers directly.
                _dispatcher.BeginInvoke(new Action<UserTaskEventsArgs>(RaiseOnNewTask), e);
            }
            else
            {
                _onNewTask?.Invoke(this, e);
            }
        }

        private void Subscribe()
        {
            // Already subscribed, so the instance keeps a single native subscription.
            if (_callbackHandle != IntPtr.Zero)
            {
                return;
            }

            UserTaskError err = _dll.UserTaskSubscribe(_namespace, _sid, _apiCallback, IntPtr.Zero, out _callbackHandle);
            if (err != UserTaskError.NoError)
            {
                throw new UserTaskException(err, "Failed to subscribe notifications");
            }
        }

        private void Unsubscribe()
        {
            if (_callbackHandle != IntPtr.Zero)
            {
                _dll.UserTaskUnsubscribe(_callbackHandle);
                _callbackHandle = IntPtr.Zero;
            }
        }

        private EventHandler<UserTaskEventsArgs> _onNewTask;
        private UserTasksDll _dll;
        private IntPtr _callbackHandle;
        private String _sid;
        private String _namespace;
        private UserTasksDll.UserTaskSubscriptionCallback _apiCallback;
        private Dispatcher _dispatcher;

        private static readonly Logger _logger = LogManager.GetCurrentClassLogger();
    }
}

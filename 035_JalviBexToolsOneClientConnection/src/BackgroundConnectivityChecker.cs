/*
 * Runs connection checks on a dedicated background thread. Callers queue ConnectionArguments per
 * UserType with Add, and the worker drains one user type's bag at a time. It checks each batch
 * through Helpers and puts paired ConnectivityResult objects into a bag that callers poll with
 * GetResult. The worker starts in the constructor, sleeps until Add signals new work or Stop is
 * called, and sets a stopped event when it exits. A mutex keeps Reset from swapping the bags while
 * a batch is being taken and checked.
 */
using JalviBex.Tools.OneClient.ConnectionChecker.HelperAgent;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace JalviBex.Tools.OneClient.ConnectionChecker
{
    internal class BackgroundConnectivityChecker : IDisposable
    {
        Thread _worker = null;

        ManualResetEvent _stopEvent = new ManualResetEvent(false);
        ManualResetEvent _workerThreadStoppedEvent = new ManualResetEvent(false);
        /// <summary>
        /// Auto-reset, so several Adds before the worker waits collapse into one wake-up; nothing
        /// is lost, because the worker drains every bag before it waits again.
        /// </summary>
        AutoResetEvent _newRequestAvailable = new AutoResetEvent(false);
        /// <summary>
        /// Held by the worker for a whole batch and by Reset, so the bags and results are never
        /// replaced between taking a batch and storing its results.
        /// </summary>
        Mutex _resetMutex = new Mutex();

        ConcurrentBag<ConnectionArguments> _userConfigurations = new ConcurrentBag<ConnectionArguments>();
        ConcurrentBag<ConnectionArguments> _networkServiceConfigurations = new ConcurrentBag<ConnectionArguments>();
        ConcurrentBag<ConnectionArguments> _systemConfigurations = new ConcurrentBag<ConnectionArguments>();

        /// <summary>
        /// A ConcurrentBag is unordered, so GetResult hands results out in no particular order.
        /// </summary>
        ConcurrentBag<ConnectivityResult> _results = new ConcurrentBag<ConnectivityResult>();

        #region Constructor
        public BackgroundConnectivityChecker()
        {
            ResetConfigurations();
            _worker = new Thread(() => WorkerThread());
            _worker.Start();
        }
        #endregion

        #region Public methods
        /// <summary>
        /// Waits for any batch in progress to finish, then discards all queued configurations and
        /// uncollected results, including those of that batch.
        /// </summary>
        public void Reset()
        {
            _resetMutex.WaitOne();

            ResetConfigurations();
            _results = new ConcurrentBag<ConnectivityResult>();

            _resetMutex.ReleaseMutex();
        }

        /// <summary>
        /// Returns true once the worker has exited, or false on timeout; -1 waits indefinitely. The
        /// stop is noticed between batches, so a batch in progress runs to completion first.
        /// </summary>
        public bool Stop(int milliseconds = -1)
        { 
            _stopEvent.Set();
            return _workerThreadStoppedEvent.WaitOne(milliseconds);
        }

        public void Add(UserType userType, IEnumerable<ConnectionArguments> configurations)
        {
            ConcurrentBag<ConnectionArguments> dstDictionary = null;
            switch (userType)
            {
                case UserType.User:
                    dstDictionary = _userConfigurations;
                    break;
                case UserType.NetworkService:
                    dstDictionary = _networkServiceConfigurations;
                    break;
                case UserType.System:
                    dstDictionary = _systemConfigurations;
                    break;
            }

            // An unrecognised UserType value drops the configurations, but the worker is still
            // signalled below.
            if (dstDictionary != null)
                foreach (ConnectionArguments config in configurations)
                    dstDictionary.Add(config);

            _newRequestAvailable.Set();
        }

        /// <summary>
        /// Returns null when no result is waiting, so callers poll repeatedly.
        /// </summary>
        public ConnectivityResult GetResult()
        {
            if (_results.TryTake(out ConnectivityResult result))
                return result;
            return null;
        }

        private bool IsConfigurationsEmpty()
        {
            return (_userConfigurations.IsEmpty) && (_networkServiceConfigurations.IsEmpty) && (_systemConfigurations.IsEmpty);
        }

        /// <summary>
        /// Picks the first non-empty bag in the order User, System, NetworkService, empties it into
        /// a list, and returns null when all are empty. For example, with 2 user and 3 system
        /// entries, one call returns the 2 user entries and the next returns the 3 system ones.
        /// </summary>
        private Tuple<UserType, IEnumerable<ConnectionArguments>> GetConfigurations()
        {
            ConcurrentBag<ConnectionArguments> dst = null;
            UserType type = UserType.User;

            //
            // Select to use User type first of all
            //
            if (!_userConfigurations.IsEmpty)
            {
                type = UserType.User;
                dst = _userConfigurations;
            }
            else
            if (!_systemConfigurations.IsEmpty)
            {
                type = UserType.System;
                dst = _systemConfigurations;
            }
            else
            if (!_networkServiceConfigurations.IsEmpty)
            {
                type = UserType.NetworkService;
                dst = _networkServiceConfigurations;
            }
            else
            {
                return null;
            }

            //
            // Take all configurations from the the dst and put them to a list.
            //

            List<ConnectionArguments> list = new List<ConnectionArguments>();
            // Items added by another thread during this loop may join this batch or stay for the
            // next iteration.
            while (! dst.IsEmpty)
            {
                if (! dst.TryTake(out ConnectionArguments args))
                    break;
                list.Add(args);
            }

            return new Tuple<UserType, IEnumerable<ConnectionArguments>>(type, list);
        }
        #endregion

        private void WorkerThread()
        {
            WaitHandle[] waitHandles = new WaitHandle[] { _stopEvent, _newRequestAvailable };

            while (true)
            {
                // WaitOne(1) polls the stop event with a 1 ms timeout, so a Stop is seen before
                // each new batch.
                while (!IsConfigurationsEmpty() && !_stopEvent.WaitOne(1))
                {
                    _resetMutex.WaitOne();

                    //
                    // Take configurations and remove them from the bags
                    //
                    var configurations = GetConfigurations();
                    // This null case happens when a Reset emptied the bags between the emptiness
                    // check and taking the mutex.
                    if (configurations == null)
                    {
                        _resetMutex.ReleaseMutex();
                        continue;
                    }

                    var connectionResultList = Helpers.CheckConnectionTo(configurations.Item1, configurations.Item2);
                    // Each check result is paired with the configuration at the same index in the
                    // batch list.
                    for (int i = 0; i < connectionResultList.Count(); i++)
                    {
                        var result = Helpers.CreateConnectionResult(connectionResultList.ElementAt(i));
                        _results.Add(
                            new ConnectivityResult()
                            {
                                Configuration = configurations.Item2.ElementAt(i),
                                Result = result
                            }
                        );
                    }

                    _resetMutex.ReleaseMutex();
                }

                // Index 0 is the stop event and ends the loop; index 1 means Add signalled, so the
                // bags are checked again.
                var waitResult = WaitHandle.WaitAny(waitHandles);

                // Stop event
                if (waitResult == 0)
                    break;
            }

            // Lets a waiting Stop return true.
            _workerThreadStoppedEvent.Set();
        }

        #region Private methods
        /// <summary>
        /// Creates new bags rather than clearing the old ones, so a reader still holding an old bag
        /// is not affected.
        /// </summary>
        protected void ResetConfigurations()
        {
            _userConfigurations = new ConcurrentBag<ConnectionArguments>();
            _systemConfigurations = new ConcurrentBag<ConnectionArguments>();
            _networkServiceConfigurations = new ConcurrentBag<ConnectionArguments>();
        }
        #endregion

        #region IDisposable Support
        private bool _disposedValue = false;

        /// <summary>
        /// Releases only the wait handles and the mutex. The worker thread is not signalled here,
        /// so it exits only through Stop.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!_disposedValue)
            {
                if (disposing)
                {
                    _stopEvent.Dispose();
                    _workerThreadStoppedEvent.Dispose();
                    _newRequestAvailable.Dispose();
                    _resetMutex.Dispose();
                }

                _disposedValue = true;
            }
        }

        public void Dispose()
        {
            Dispose(true);
        }
        #endregion
    }
}

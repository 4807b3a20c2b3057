/*
 * Wraps the update agent library in an object that owns one native handle and one progress
 * callback. Initialize fills the handle, which later calls pass back unchanged; until then it is
 * zero. Progress arrives through a single delegate, is copied into ProgressEventArgs and raised as
 * OnProgress. It runs on the constructing thread's dispatcher when it arrives on another thread.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows.Threading;
using NLog;

namespace JalviBex.Api
{
    public class AutomaticUpdateAgentApi : IDisposable
    {
        private static Logger _logger = LogManager.GetCurrentClassLogger();

        internal IntPtr _handle = IntPtr.Zero;

        private AutomaticUpdateAgentDll _dll;
        private readonly Dispatcher _dispatcher;

        /// <summary>
        /// Kept in a field so the delegate stays reachable while native code may call it; a
        /// temporary delegate could be garbage collected first.
        /// </summary>
        private AutomaticUpdateAgentDll.ProgressNotificationCallback _apiProgressCallback;
        private event ProgressEvent OnProgress;


        public AutomaticUpdateAgentApi()
        {
            _dll = new AutomaticUpdateAgentDll();
            // Dispatcher of the constructing thread, used to run progress handlers on that thread.
            _dispatcher = Dispatcher.CurrentDispatcher;
            _apiProgressCallback = Guts2ProgressCallback;
        }

        public void Dispose()
        {
            // A second Dispose returns here because the first one clears the field.
            if (_dll is null)
            {
                return;
            }

            _dll.Dispose();
            _dll = null;
        }

        public string ErrorToString(AUAError error)
        {
            return _dll.ErrorToString(error);
        }

        public AUAError Initialize(string module, string moduleVersion, string application, string applicationVersion)
        {
            return _dll.Initialize(module, moduleVersion, application, applicationVersion, ref _handle);
        }

        public AUAError Uninitialize()
        {
            return _dll.Uninitialize(_handle);
        }

        public AUAError RegisterForProgressNotification(ProgressEvent progressEvent)
        {
            // Every registration hands over the same callback with no custom data; the caller's
            // handler joins OnProgress only when the library answers Ok.
            var result = _dll.RegisterForProgressNotification(_handle, _apiProgressCallback, IntPtr.Zero);

            if (result == AUAError.Ok)
            {
                OnProgress += progressEvent;
            }

            return result;
        }

        public AUAError UnRegisterForProgressNotification(ProgressEvent progressEvent)
        {
            // The library call takes only the handle, not a handler; the given handler leaves
            // OnProgress only on Ok.
            var result = _dll.UnRegisterForProgressNotification(_handle);

            if (result == AUAError.Ok)
            {
                OnProgress -= progressEvent;
            }

            return result;
        }

        private void Guts2ProgressCallback(Int32 channel, ProgressResult result, ProgressResultReason reason, IntPtr progressData, IntPtr customData)
        {
            try
            {
                // Copies the native status block using the fixed offsets declared on
                // ProgressStatus.
                var raw = (ProgressStatus)Marshal.PtrToStructure(progressData, typeof(ProgressStatus));

                var retval = new ProgressEventArgs
                {
                    Status = raw.CommunicationStatus,
                    Progress = raw.DownloadProgress,
                    Name = raw.DownloadName,
                    FailureReason = raw.FailureReason
                };

                if (!(_dispatcher is null) && _dispatcher != Dispatcher.CurrentDispatcher)
                {
                    // Invoke is synchronous, so the library's calling thread waits until the
                    // handlers finish on the dispatcher thread.
                    _dispatcher.Invoke(OnProgress, retval);
                }
                else
                {
                    OnProgress(retval);
                }
            }
            catch (Exception e)
            {
                // Marshaling and handler exceptions stop here so none reach the native caller.
                _logger.Error(e, "Failed to decode progress status");
            }
        }

        public AUAError ForceCheckNow()
        {
            return _dll.ForceCheckNow(_handle);
        }
    }
}

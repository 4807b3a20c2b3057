/*
 * Runs an action on a thread-pool thread and blocks the calling thread until it finishes. A
 * captured exception is passed to onError on the caller's thread and the method returns false;
 * otherwise it returns true.
 */
using System;
using System.Threading;

namespace EmailScanningSettingsUI
{
    internal static class ThreadingHelper
    {
        public static bool ExecuteInNonUiThread(Action action, Action<Exception> onError)
        {
            WorkItemState state = new WorkItemState();

            ThreadPool.QueueUserWorkItem(state1 => DoWork(action, (WorkItemState)state1), state);
            state.completedEvent.WaitOne();

            if (state.exception != null)
            {
                onError(state.exception);
                return false;
            }

            return true;
        }

        private static void DoWork(Action action, WorkItemState state)
        {
            try
            {
                action();
            }
            catch (Exception e)
            {
                state.exception = e;
            }
            finally
            {
                // The event is set in finally so the waiting caller is released even when the
                // action throws. The exception is stored first, so the caller sees it once WaitOne
                // returns.
                state.completedEvent.Set();
            }
        }

        class WorkItemState
        {
            public Exception exception;
            public readonly ManualResetEvent completedEvent = new ManualResetEvent(false);
        }
    }
}

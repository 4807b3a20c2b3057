using System;
using System.Collections.Generic;
using System.Threading;
using NLog;

namespace JalviBex.UI.AppFileControl.Helpers
{
    public class ActivationEventArgs : EventArgs
    {
        public ActivationEventArgs(int eventIndex)
        {
            EventIndex = eventIndex;
        }

        public int EventIndex { get; }
    }

    /// <summary>
    /// One named auto-reset event per index; the process that creates the first event is the first
    /// instance and listens on all of them. A later launch sets the event of the index it wants
    /// activated.
    /// </summary>
    internal sealed class SingleApplicationGuard : IDisposable
    {
        private static readonly Logger _logger = LogManager.GetCurrentClassLogger();

        private readonly SynchronizationContext _context;
        private readonly List<EventWaitHandle> _events = new List<EventWaitHandle>();
        private readonly List<RegisteredWaitHandle> _registeredHandles = new List<RegisteredWaitHandle>();

        public SingleApplicationGuard(string applicationGuid, int indexCount, SynchronizationContext context)
        {
            _context = context;

            for (var index = 0; index < indexCount; index++)
            {
                var waitHandle = new EventWaitHandle(false, EventResetMode.AutoReset, applicationGuid + "_" + index, out var createdNew);
                if (index == 0)
                {
                    IsFirstInstance = createdNew;
                }
                _events.Add(waitHandle);
            }

            if (IsFirstInstance)
            {
                for (var index = 0; index < _events.Count; index++)
                {
                    var eventIndex = index;
                    _registeredHandles.Add(ThreadPool.RegisterWaitForSingleObject(_events[index],
                        (state, timedOut) => OnActivateRequest(eventIndex), null, Timeout.Infinite, false));
                }
            }
        }

        public bool IsFirstInstance { get; }

        public event ActivationEventHandler ActivatedWithIndex;

        /// <summary>
        /// An index outside the known range is clamped to it.
        /// </summary>
        public void SendActivateRequest(int index)
        {
            if (_events.Count == 0)
            {
                return;
            }

            index = Math.Max(0, Math.Min(index, _events.Count - 1));
            _logger.Info($"Send activation request {index}");
            _events[index].Set();
        }

        public void Dispose()
        {
            foreach (var registeredHandle in _registeredHandles)
            {
                registeredHandle.Unregister(null);
            }
            _registeredHandles.Clear();

            foreach (var waitHandle in _events)
            {
                waitHandle.Close();
            }
            _events.Clear();
        }

        private void OnActivateRequest(int index)
        {
            var args = new ActivationEventArgs(index);
            if (_context != null)
            {
                _context.Post(_ => RaiseActivated(args), null);
            }
            else
            {
                RaiseActivated(args);
            }
        }

        private void RaiseActivated(ActivationEventArgs args)
        {
            try
            {
                ActivatedWithIndex?.Invoke(this, args);
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "Activation handler failure.");
            }
        }
    }
}

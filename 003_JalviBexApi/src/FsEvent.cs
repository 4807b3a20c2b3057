/*
 * Builds an event in memory (properties, records, timestamps, action) and sends it through a
 * native event library in one pass. Each Create, CreateForAll or Update call loads the library on
 * first use and asks it for a fresh event handle. It copies all buffered state onto that handle,
 * performs the chosen add or update, and frees the handle. Returned error codes go through
 * CheckResult, so a non-success code aborts with an EventException carrying the library's own
 * message. The loaded library object is kept until Dispose or the finalizer releases it.
 */
using JalviBex.Api.EventInternal;
using System;
using System.Collections.Generic;

namespace JalviBex.Api
{
    public class FsEvent : IDisposable
    {
        private EventsDll _dll;
        private Dictionary<string, string> _properties = new Dictionary<string, string>();
        private List<EventRecord> _records = new List<EventRecord>();

        /// <summary>
        /// A value of -1 means unset. SetTimestamps sends begin and end only when both are set, so
        /// setting just one of them has no effect.
        /// </summary>
        public long BeginTime { get; set; } = -1;
        public long EndTime { get; set; } = -1;
        public long ExpirationTime { get; set; } = -1;

        protected IReadOnlyDictionary<string, string> Properties => _properties;
        protected IReadOnlyList<EventRecord> Records => _records;

        public string Type { get; private set; }
        public EventImportance Importance { get; private set; }
        public EventCategory Category { get; private set; }
        public EventAction Action { get; set; }

        /// <summary>
        /// CreateOrUpdate switches on this value. Only Update uses referenceId, and it yields no
        /// new id.
        /// </summary>
        public enum EventOperation : uint
        {
            Create = 0,
            CreateForAll = 1,
            Update = 2
        }

        public FsEvent(string type, EventImportance importance, EventCategory category)
        {
            Type = type;
            Importance = importance;
            Category = category;
        }

        ~FsEvent()
        {
            Dispose(false);
        }

        /// <summary>
        /// Set a property.
        /// </summary>
        /// <param name="name">Property name.</param>
        /// <param name="value">Property value, if this is null or empty, it will be removed</param>
        public void SetProperty(string name, string value)
        {
            // An empty string counts as absent: SetProperty("x", "") removes x rather than storing
            // "".
            if (!string.IsNullOrEmpty(value))
                _properties[name] = value;
            else
                _properties.Remove(name);
        }

        public void AddRecord(EventRecord record)
        {
            _records.Add(record);
        }
        public void AddRecords(IEnumerable<EventRecord> records)
        {
            _records.AddRange(records);
        }

        public long Create()
        {
            return CreateOrUpdate(EventOperation.Create, null, 0);
        }

        public long Create(string sid)
        {
            return CreateOrUpdate(EventOperation.Create, sid, 0);
        }

        public long CreateForAll()
        {
            return CreateOrUpdate(EventOperation.CreateForAll, null, 0);
        }

        /// <summary>
        /// The id from CreateOrUpdate is discarded here, since an update leaves it at -1.
        /// </summary>
        public void Update(long referenceId)
        {
            CreateOrUpdate(EventOperation.Update, null, referenceId);
        }

        protected virtual long CreateOrUpdate(EventOperation op, string sid, long referenceId)
        {
            LoadDll();
            long id = -1;
            EventError ret = EventError.Generic;
            // ret starts as Generic, so unless the call writes Success back through the ref,
            // CheckResult below throws.
            IntPtr handle = _dll.FsEventCreate(Type, Importance, Category, ref ret);

            // check error 
            CheckResult(ret);

            // A failed create throws before this point, while no handle exists to free. From here
            // on, any throw still releases the handle in finally.
            try
            {
                // Properties, timestamps, records and action are all applied before the add or
                // update. The first failing call stops the rest, and the event is never submitted.
                SetProperties(handle);
                SetTimestamps(handle);
                SetRecords(handle);
                SetAction(handle);

                switch (op)
                {
                    case EventOperation.CreateForAll:
                        ret = _dll.FsEventAddAll(handle, ref id);
                        break;
                    case EventOperation.Create:
                        ret = _dll.FsEventAddEvent(handle, sid, ref id);
                        break;
                    case EventOperation.Update:
                        ret = _dll.FsEventUpdateEvent(handle, referenceId);
                        break;
                    // A value outside the declared ones sends nothing. ret still holds Success
                    // from the earlier check, so -1 is returned without error.
                    default:
                        break;
                }

                // check error
                CheckResult(ret);
            }
            finally
            {
                _dll.FsEventFree(handle);
            }
            // This stays -1 for Update, because only the two add calls fill id.
            return id;
        }

        private void SetProperties(IntPtr handle)
        {
            foreach (KeyValuePair<string, string> pair in Properties)
            {
                CheckResult(_dll.FsEventSetProperty(handle, pair.Key, pair.Value));
            }
        }

        private void SetRecords(IntPtr handle)
        {
            foreach (EventRecord record in Records)
            {
                // Each record gets its own native handle, which is filled, attached to the event,
                // then freed in finally whether or not attaching succeeded.
                IntPtr recordhandle = _dll.FsEventCreateRecord();

                try
                {
                    foreach (KeyValuePair<string, string> pair in record.Records)
                    {
                        EventError error = _dll.FsEventRecordSetProperty(recordhandle, pair.Key, pair.Value);

                        // check error
                        CheckResult(error);

                    }
                    EventError ret = _dll.FsEventAddRecord(handle, recordhandle);

                    // check error
                    CheckResult(ret);
                }
                finally
                {
                    _dll.FsEventFreeRecord(recordhandle);
                }
            }
        }

        private void SetTimestamps(IntPtr handle)
        {
            // Expiration is sent on its own, independent of the begin/end pair.
            if (ExpirationTime != -1)
            {
                CheckResult(_dll.FsEventSetExpiration(handle, ExpirationTime));
            }

            if (BeginTime != -1 && EndTime != -1)
            {
                CheckResult(_dll.FsEventSetTimestamps(handle, BeginTime, EndTime));
            }
        }

        private void SetAction(IntPtr handle)
        {
            if (Action != null)
            {
                // The flags are cast to uint for the native call. A null Action sends nothing.
                CheckResult(_dll.FsEventSetAction(handle, Action.Type, (uint)Action.Flags, Action.Context, Action.Parameter));
            }
        }

        /// <summary>
        /// Throw on invalid event.
        /// </summary>
        /// <param name="error">The error</param>
        protected void CheckResult(EventError error)
        {
            if (error != EventError.Success)
            {
                throw new EventException(error, GetErrorString(error));
            }
        }

        /// <summary>
        /// This needs _dll to be loaded. In the shown paths, CheckResult only runs after LoadDll.
        /// </summary>
        protected string GetErrorString(EventError error)
        {
            return _dll.ErrorAsString(error);
        }

        /// <summary>
        /// Load EventsDll if not loaded. Throws exception on error.
        /// </summary>
        protected virtual void LoadDll()
        {
            // The library is loaded lazily once and reused. A constructor failure becomes
            // ServiceUnavailable, with the original exception kept as inner.
            if (_dll == null)
            {
                try
                {
                    _dll = new EventsDll();
                }
                catch (Exception e)
                {
                    throw new EventException(EventError.ServiceUnavailable, "Failed to load dll", e);
                }
            }
        }

        #region IDisposable Support
        public void Dispose()
        {
            Dispose(true);
            // After an explicit dispose the finalizer has nothing left to do, so it is suppressed.
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            // Both the Dispose and finalizer paths release the library the same way, without
            // reading the disposing flag. Because _dll is nulled, a second call does nothing, and
            // a later Create loads the library again.
            if (_dll != null)
            {
                _dll.Dispose();
                _dll = null;
            }
        }
        #endregion
    }
}

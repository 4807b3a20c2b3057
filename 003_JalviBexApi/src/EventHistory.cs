/*
 * Wraps a native event library so callers can read a paged, optionally filtered list of stored
 * events and get pushed notifications of new ones. The native list handle is opened lazily: the
 * first subscription to Updated opens it, and changing ListFilter closes and reopens it. Paging
 * reads through GetEvents and GetPreparedEvents therefore need an open handle. Notifications
 * arrive on PumpCallback, are parsed from UTF-8 JSON, optionally turned into UIEvent objects when
 * CallbackFlags includes Prepared, and are handed to subscribers asynchronously. Dispose releases
 * the filter, the list handle and the library wrapper, in that order.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using NLog;
using JalviBex.Tools;

namespace JalviBex.Api
{

    public class EventHistory : IDisposable
    {
        /// <summary>
        /// Bit flags that choose what extra data PumpCallback adds to each notification; Prepared
        /// makes it also build a UIEvent from the event's descriptor.
        /// </summary>
        [Flags]
        public enum CallbackDataType
        {
            None = 0,
            Prepared = 1
        }

        private EventsDll _dll = null;
        /// <summary>
        /// Holding the callback delegate in a field keeps it reachable for as long as this instance
        /// is, since it is handed to native code in OpenList.
        /// </summary>
        private readonly EventsDll.PumpCallback _apiCallback;
        internal EventDescriptors _eventDescriptors = null;


        /// <summary>
        /// The filter used when the list is opened; its native Handle is passed only if Generate
        /// has already produced a valid one.
        /// </summary>
        private EventHistoryFilter _currentFilter = null;

        public CallbackDataType CallbackFlags { get; set; }

        /// <summary>
        /// The setter compares by reference, so assigning the same filter object again does not
        /// reopen the list, while any different object closes the current handle and opens a new
        /// one with it.
        /// </summary>
        public EventHistoryFilter ListFilter
        {
            get
            {
                return _currentFilter;
            }
            set
            {
                if (_currentFilter != value)
                {
                    _currentFilter = value;

                    ResetListWithCurrentFilter();
                }
            }
        }

        /// <summary>
        /// LoadDll must run first because every later call goes through _dll. The filter is only
        /// stored here, and no list is opened yet.
        /// </summary>
        public EventHistory(EventHistoryFilter filter)
        {
            LoadDll();
            _apiCallback = PumpCallback;

            _currentFilter = filter;

            _eventDescriptors = new EventDescriptors();
            _eventDescriptors.LoadDescriptors();
        }

        public EventHistory() : this(null)
        {
        }

        ~EventHistory()
        {
            Dispose(false);
        }

        #region IDisposable
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Runs only on an explicit Dispose, and only while _dll is set, so a second call does
        /// nothing. The current filter is disposed here, so this object owns whatever filter it
        /// holds at that point. The list is closed before the library wrapper is disposed because
        /// closing needs _dll.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                // instance-fields
                if (_dll != null)
                {
                    if (_currentFilter!=null)
                    {
                        _currentFilter.Dispose();
                    }

                    if (_listHandle != IntPtr.Zero)
                    {
                        _dll.FsEventCloseList(_listHandle);
                        _listHandle = IntPtr.Zero;
                    }

                    _dll.Dispose();
                    _dll = null;
                }
            }
        }
        #endregion IDisposable

        /// <summary>
        /// Zero means no list is open; GetEvents throws in that state, and OpenList and
        /// CloseListHandleIfNeeded treat it as the closed marker.
        /// </summary>
        private IntPtr _listHandle = IntPtr.Zero;
        private readonly static Logger _logger = LogManager.GetCurrentClassLogger();
        private event EventHandler<EventHistoryEventArgs> _listUpdated;
        /// <summary>
        /// Adding a handler opens the list, or reuses it if it is already open. If opening fails,
        /// the handler is silently not added.
        /// </summary>
        public event EventHandler<EventHistoryEventArgs> Updated
        {
            add
            {
                _listHandle = OpenList();
                if (IntPtr.Zero != _listHandle)
                {
                    _listUpdated += value;
                }
            }

            remove
            {
                if (_listUpdated != null)
                {
                    _listUpdated -= value;
                    // The handle is closed only when the last handler is removed; the list stays
                    // open while anyone still listens.
                    if (_listUpdated == null)
                    {
                        CloseListHandleIfNeeded();
                    }
                }
            }
        }





        /// <summary>
        /// Looks the name up in the loaded descriptor dictionary and returns null, after logging a
        /// warning, when it is missing.
        /// </summary>
        public EventDescriptor GetEventDescriptor(string name)
        {
            if (_eventDescriptors.Descriptors.ContainsKey(name))
            {
                return _eventDescriptors.Descriptors[name];
            }

            _logger.Warn("Descriptor for event " + name + " does not exist");

            return null;
        }

        /// <summary>
        /// Requests one page of events from the native list as a UTF-8 JSON buffer and deserializes
        /// it into an EventHistoryList. A native error yields an empty list, while a parse or other
        /// failure yields null, so callers must handle both.
        /// </summary>
        public EventHistoryList GetEvents(UInt32 offset, UInt32 count)
        {
            if (_listHandle == IntPtr.Zero)
            {
                throw new NullReferenceException("Event list handle is null");
            }

            IntPtr jsonPtr = IntPtr.Zero;
            UIntPtr jsonLenPtr = UIntPtr.Zero;

            EventError res = _dll.FsEventGetEvents(_listHandle,
                                                  new UIntPtr(offset),
                                                  new UIntPtr(count),
                                                  ref jsonPtr,
                                                  ref jsonLenPtr);

            if (EventError.Success != res)
            {
                _dll.FsEventFreeString(jsonPtr);
                _logger.Info("Failed to get events : " + _dll.ErrorAsString(res));
                return new EventHistoryList();
            }

            try
            {
                // The length is cast down to int before conversion; trailing NUL characters are
                // trimmed so they never reach the JSON parser.
                string json = MarshalExtensions.PtrToStringUtf8(jsonPtr, (int)(UInt32)jsonLenPtr).TrimEnd('\0');
                EventHistoryList history = JsonConvert.DeserializeObject<EventHistoryList>(json);

                _dll.FsEventFreeString(jsonPtr);
                return history;
            }
            catch (JsonException ex)
            {
                _logger.Error(ex, string.Format("Failed to deserialize events. Offset={0}, count={1}. Data ={2}", offset, count, jsonPtr));
            }
            catch (Exception ex)
            {
                _logger.Error(ex, string.Format("Something wwent wrong..."));
            }

            return null;
        }

        /// <summary>
        /// Fetches a page through GetEvents and converts each item with its descriptor into a
        /// UIEvent. Items with no descriptor are dropped, so Data can hold fewer entries than Count
        /// reports. A null page becomes an empty result with zero totals.
        /// </summary>
        public UIEventList GetPreparedEvents(UInt32 offset, UInt32 count)
        {
            EventHistoryList history = GetEvents(offset,count);

            if (null==history)
            {
                return new UIEventList()
                {
                    Total = 0,
                    Count = 0,
                    Offset = 0,
                    Data = new List<UIEvent>()
                };
            }

            List<UIEvent> uiList = new List<UIEvent>();

            if (history.Data!=null)
            {
                foreach (EventHistoryListItem item in history.Data)
                {
                    EventDescriptor descriptor = GetEventDescriptor(item.Name);
                    if (null == descriptor)
                    {
                        _logger.Info("Failed to find descriptor for event " + item.Name);
                        continue;
                    }

                    UIEvent uiEvent = new UIEvent();
                    uiEvent.Generate(descriptor, item);

                    uiList.Add(uiEvent);
                }
            }

            return new UIEventList()
            {
                Total = history.Total,
                Count = history.Count,
                Offset = history.Offset,
                Data = uiList
            };
        }


        /// <summary>
        /// Deletes every event in the namespace given by Resolvers.CurrentNamespace; a failure is
        /// only logged and not thrown.
        /// </summary>
        public void DeleteAllEvents()
        {
            EventError res = _dll.FsEventDeleteAllEventsNS(JalviBex.OneClient.Resolvers.CurrentNamespace);
            if (EventError.Success != res)
            {
                _logger.Error("Failed to delete all events : " + _dll.ErrorAsString(res));
            }
        }

        #region Manage LIB
        private void LoadDll()
        {
            try
            {
                _dll = new EventsDll();
            }
            catch (Exception ex)
            {
                throw new EventException(EventError.ServiceUnavailable, "Failed to load dll", ex);
            }
        }

        /// <summary>
        /// Returns the existing handle if one is open, so repeated subscriptions share one list. An
        /// invalid or absent filter is passed as zero. Zero is returned on any failure, and callers
        /// treat that as "not open".
        /// </summary>
        private IntPtr OpenList()
        {
            if (_listHandle != IntPtr.Zero)
            {
                return _listHandle;
            }

            IntPtr filterPtr = IntPtr.Zero;
            if (_currentFilter!=null)
            {
                filterPtr = _currentFilter.IsValid ? _currentFilter.Handle : IntPtr.Zero;
            }

            EventError result = EventError.Generic;

            IntPtr listHandle = _dll.FsEventOpenListNS(JalviBex.OneClient.Resolvers.CurrentNamespace, filterPtr, _apiCallback, IntPtr.Zero, out result);
            if (IntPtr.Zero == listHandle || EventError.Success != result)
            {
                _logger.Error("Failed to open event List : " + _dll.ErrorAsString(result));
                return IntPtr.Zero;
            }

            return listHandle;
        }
        
        /// <summary>
        /// Called by the native library for each list change. A hint with the DeleteAll bit carries
        /// no event payload, so Event and UiEvent stay null. All exceptions are caught and logged
        /// so none propagate back to the native caller, and the return value is 0 in every case.
        /// </summary>
        private int PumpCallback(long id, IntPtr json, UIntPtr len, uint hint, IntPtr context)
        {
            try
            {
                EventHistoryCallbackHint eventHint = (EventHistoryCallbackHint)hint;
                EventHistoryEventArgs args = new EventHistoryEventArgs();

                if ((eventHint & EventHistoryCallbackHint.DeleteAll) != EventHistoryCallbackHint.DeleteAll)
                {
                    string jsonEvent = MarshalExtensions.PtrToStringUtf8(json, (int)(UInt32)len).TrimEnd('\0');

                    args.Event = JsonConvert.DeserializeObject<EventHistoryListItem>(jsonEvent);
                    args.UiEvent = AddPreparedDataIfNeeded(args.Event);
                }

                args.Hint = eventHint;

                RaiseNewEvent(args);
            }
            catch (Exception ex)
            {
                _logger.Error(ex, string.Format("Failed to deserialize events : {0}", json));
            }

            return 0;
        }

        /// <summary>
        /// Returns null unless CallbackFlags includes Prepared. With the flag set, it returns a
        /// UIEvent when the event's descriptor exists and logs a warning otherwise.
        /// </summary>
        private UIEvent AddPreparedDataIfNeeded(EventHistoryListItem item)
        {
            if ((CallbackFlags & CallbackDataType.Prepared) != CallbackDataType.Prepared)
            {
                return null;
            }

            EventDescriptor descriptor = GetEventDescriptor (item.Name);

            if (null!=descriptor)
            {
                UIEvent uiEvent = new UIEvent();
                uiEvent.Generate(descriptor, item);
                return uiEvent;
            }

            _logger.Warn("Could not find descriptor for " + item.Name);

            return null;
        }

        private void RaiseNewEvent(EventHistoryEventArgs e)
        {
            // Copying the delegate to a local first means handlers removed during iteration do not
            // affect this dispatch.
            EventHandler<EventHistoryEventArgs> handlers = _listUpdated;
            if (handlers!=null)
            {
                foreach (EventHandler<EventHistoryEventArgs> handler in handlers.GetInvocationList())
                {
                    // BeginInvoke queues each handler separately, so PumpCallback returns without
                    // waiting for subscribers, and handlers may run concurrently and in any order.
                    handler.BeginInvoke(this, e, null, null);
                }
            }
        }

        /// <summary>
        /// Used by the ListFilter setter; closing first prevents OpenList from returning the old
        /// handle unchanged.
        /// </summary>
        private void ResetListWithCurrentFilter()
        {
            CloseListHandleIfNeeded();
            _listHandle = OpenList();
        }

        /// <summary>
        /// The handle is cleared even when the native close reports an error, so a failed close is
        /// not retried.
        /// </summary>
        private void CloseListHandleIfNeeded()
        {
            if (_listHandle != IntPtr.Zero)
            {
                EventError result = _dll.FsEventCloseList(_listHandle);
                if (EventError.Success != result)
                {
                    _logger.Error("Failed to close list : " + _dll.ErrorAsString(result));
                }

                _listHandle = IntPtr.Zero;
            }
        }
        #endregion Manage LIB

    }
}

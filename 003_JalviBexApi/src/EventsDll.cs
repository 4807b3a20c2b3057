/*
 * Loads the native events library through a DllLoader and exposes its exports as typed delegates
 * that callers invoke directly. The constructor resolves each export once, by its exported name,
 * into a readonly field. Callers work with opaque IntPtr handles: events, records, filters and
 * lists are created, filled and freed through separate calls. Most calls report status through an
 * EventError value, which ErrorAsString turns into text. Dispose releases the loader once, and
 * repeated calls return early.
 */
using System;
using System.Net.NetworkInformation;
using System.Runtime.InteropServices;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using JalviBex.Utils;
using System.Windows.Threading;


namespace JalviBex.Api
{
    internal sealed class EventsDll : IDisposable
    {
        /// <summary>
        /// Both library file names are handed to the loader together; which one is actually loaded
        /// is decided inside DllLoader.
        /// </summary>
        private const string DllName32 = "fs_events_api_32.dll";
        private const string DllName64 = "fs_events_api_64.dll";

        /// <summary>
        /// Native code calls this with an id, a pointer to JSON bytes and their length passed
        /// separately, a hint value and a context pointer. The JSON arrives as a raw pointer, so
        /// the CharSet setting has no effect on it.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.StdCall, CharSet = CharSet.Ansi)]
        public delegate int PumpCallback(long id, IntPtr json, UIntPtr jsonLen, uint hint, IntPtr context);

        /// <summary>
        /// Takes a namespace string, a filter handle, the callback and a context pointer together,
        /// and returns a list handle as an IntPtr. Failure details come back through the out error.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.StdCall, CharSet = CharSet.Unicode)]
        public delegate IntPtr
        FsEventOpenListNSPtr
        (
            [In]    String          ns,
            [In]    IntPtr          filter,
            [In]    PumpCallback    callback,
            [In]    IntPtr          context,
            [Out]   out EventError   error
        );

        /// <summary>
        /// Same signature as FsEventOpenListNSPtr, but it is bound to the separate
        /// FsEvent_OpenListElevatedNS export.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.StdCall, CharSet = CharSet.Unicode)]
        public delegate IntPtr
        FsEventOpenListElevatedNSPtr
        (
            [In]    String          ns,
            [In]    IntPtr          filter,
            [In]    PumpCallback    callback,
            [In]    IntPtr          context,
            [Out]   out EventError   error
        );

        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        public delegate EventError
        FsEventCloseListPtr(
            [In]    IntPtr handle
        );

        /// <summary>
        /// json and jsonSize are passed by reference, so the native side can both read them and
        /// write back a pointer and a size. offset and count are pointer-sized (4 bytes in a 32-bit
        /// process, 8 in a 64-bit one).
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.StdCall,CharSet = CharSet.Ansi)]
        public delegate EventError FsEventGetEventsPtr([In] IntPtr handle, [In] UIntPtr offset, [In] UIntPtr count, [In, Out] ref IntPtr json, [In, Out] ref UIntPtr jsonSize);
        
        /// <summary>
        /// Strings in this and the other CharSet.Unicode delegates are marshalled as UTF-16. The
        /// ref error must be assigned by the caller before the call.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.StdCall, CharSet = CharSet.Unicode)]
        public delegate IntPtr FsEventCreatePtr([In] String type, [In] EventImportance importance, [In] EventCategory category, [In, Out] ref EventError error);
        [UnmanagedFunctionPointer(CallingConvention.StdCall, CharSet = CharSet.Unicode)]
        public delegate EventError FsEventSetPropertyPtr([In] IntPtr handle, [In] String name, [In] String value);
        /// <summary>
        /// Takes no arguments and reports no error code, so the returned IntPtr is the only result
        /// to check.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.StdCall, CharSet = CharSet.Unicode)]
        public delegate IntPtr FsEventCreateRecordPtr();
        [UnmanagedFunctionPointer(CallingConvention.StdCall, CharSet = CharSet.Unicode)]
        public delegate EventError FsEventRecordSetPropertyPtr([In] IntPtr recordHandle, [In] String name, [In] String value);

        [UnmanagedFunctionPointer(CallingConvention.StdCall, CharSet = CharSet.Unicode)]
        public delegate EventError FsEventAddRecordPtr([In] IntPtr handle, [In] IntPtr recordHandle);
        /// <summary>
        /// No CharSet is set here; context and param are explicitly marshalled as null-terminated
        /// UTF-8, unlike the UTF-16 strings of the neighbouring delegates.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        public delegate EventError FsEventSetActionPtr([In] IntPtr handle, [In] EventActionType type, [In] uint actionFlags
            , [MarshalAs(UnmanagedType.LPUTF8Str)] [In] String context
            , [MarshalAs(UnmanagedType.LPUTF8Str)] [In] String param);
        [UnmanagedFunctionPointer(CallingConvention.StdCall, CharSet = CharSet.Unicode)]
        public delegate EventError FsEventSetTimestampsPtr([In] IntPtr handle, [In] Int64 begin, [In] Int64 end);
        [UnmanagedFunctionPointer(CallingConvention.StdCall, CharSet = CharSet.Unicode)]
        public delegate EventError FsEventSetExpirationPtr([In] IntPtr handle, [In] Int64 expire);
        /// <summary>
        /// referenceId is passed by ref, so the native side can write an Int64 id back, the same
        /// type that UpdateEvent and LoadEvent take.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.StdCall, CharSet = CharSet.Unicode)]
        public delegate EventError FsEventAddEventPtr([In] IntPtr handle, [In] String sid, [In, Out] ref Int64 referenceId);
        [UnmanagedFunctionPointer(CallingConvention.StdCall, CharSet = CharSet.Unicode)]
        public delegate EventError FsEventAddEventAllPtr([In] IntPtr handle, [In, Out] ref Int64 referenceId);
        [UnmanagedFunctionPointer(CallingConvention.StdCall, CharSet = CharSet.Unicode)]
        public delegate EventError FsEventUpdateEventPtr([In] IntPtr handle, [In] Int64 referenceId);
        /// <summary>
        /// Unlike FsEventCreate, this returns the status code and hands the handle back through an
        /// out parameter.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.StdCall, CharSet = CharSet.Unicode)]
        public delegate EventError FsEventLoadEventPtr([In] Int64 referenceId, [Out] out IntPtr handle);
		[UnmanagedFunctionPointer(CallingConvention.StdCall,CharSet = CharSet.Unicode)]
		public delegate EventError FsEventFreePtr([In] IntPtr handle);
        [UnmanagedFunctionPointer(CallingConvention.StdCall,CharSet = CharSet.Unicode)]
		public delegate EventError FsEventFreeRecordPtr([In] IntPtr handle);
        /// <summary>
        /// Private; outside code reaches it only through ErrorAsString, which converts the returned
        /// pointer into a managed string.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.StdCall, CharSet = CharSet.Unicode)]
        private delegate IntPtr FsEventErrorAsStringPtr([In] EventError error);
        
        /// <summary>
        /// Returns a filter handle and reports failure through the ref error, which must be
        /// definitely assigned before the call because it is passed by ref.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        public delegate IntPtr FsEventMakeFilterPtr([In, Out] ref EventError error);
        /// <summary>
        /// Filter conditions are marshalled as UTF-8, like SetAction's strings, while the sid
        /// passed to FsEventAddEventPtr is UTF-16.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        public delegate EventError FsEventFilterAddSidConditionPtr([In] IntPtr handle, [In, MarshalAs(UnmanagedType.LPUTF8Str)] String sid);
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        public delegate EventError FsEventFilterAddExpirationConditionPtr([In] IntPtr handle, [In, MarshalAs(UnmanagedType.LPUTF8Str)] String condition);
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        public delegate EventError FsEventFilterAddCategoryConditionPtr([In] IntPtr handle, [In, MarshalAs(UnmanagedType.LPUTF8Str)] String condition);
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        public delegate EventError FsEventFreeFilterPtr([In] IntPtr handle);

        [UnmanagedFunctionPointer(CallingConvention.StdCall, CharSet = CharSet.Unicode)]
        public delegate EventError FsEventDeleteAllEventsNSPtr(String ns);

        /// <summary>
        /// Takes a raw pointer and returns nothing, so no status is available from this call.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.StdCall, CharSet = CharSet.Ansi)]
        public delegate void FsEventFreeStringPtr(IntPtr str);

        private readonly Utils.DllLoader _loader;

        /// <summary>
        /// Set before the loader is disposed, so a second Dispose call returns without touching
        /// _loader again.
        /// </summary>
        private volatile bool _isDisposed;

        /// <summary>
        /// These are public readonly fields, so callers invoke the delegates directly and they can
        /// only be assigned in the constructor.
        /// </summary>
        public readonly FsEventCreatePtr FsEventCreate;
        public readonly FsEventSetPropertyPtr FsEventSetProperty;
        public readonly FsEventCreateRecordPtr FsEventCreateRecord;
        public readonly FsEventRecordSetPropertyPtr FsEventRecordSetProperty;
        public readonly FsEventAddRecordPtr FsEventAddRecord;
        public readonly FsEventSetActionPtr FsEventSetAction;
        public readonly FsEventSetTimestampsPtr FsEventSetTimestamps;
        public readonly FsEventSetExpirationPtr FsEventSetExpiration;
        public readonly FsEventAddEventPtr FsEventAddEvent;
        public readonly FsEventAddEventAllPtr FsEventAddAll;
        public readonly FsEventUpdateEventPtr FsEventUpdateEvent;
        public readonly FsEventLoadEventPtr FsEventLoadEvent;
        public readonly FsEventFreePtr FsEventFree;
        public readonly FsEventFreeRecordPtr FsEventFreeRecord;
        private readonly FsEventErrorAsStringPtr FsEventErrorAsString;
        public readonly FsEventOpenListNSPtr FsEventOpenListNS;
        public readonly FsEventOpenListElevatedNSPtr FsEventOpenListElevatedNS;
        public readonly FsEventCloseListPtr FsEventCloseList;
        public readonly FsEventGetEventsPtr FsEventGetEvents;
        public readonly FsEventMakeFilterPtr FsEventMakeFilter;
        public readonly FsEventFilterAddSidConditionPtr FsEventFilterAddSidCondition;
        public readonly FsEventFilterAddExpirationConditionPtr FsEventFilterAddExpirationCondition;
        public readonly FsEventFilterAddCategoryConditionPtr FsEventFilterAddCategoryCondition;
        public readonly FsEventFreeFilterPtr FsEventFreeFilter;
        public readonly FsEventDeleteAllEventsNSPtr FsEventDeleteAllEventsNS;
		public readonly FsEventFreeStringPtr FsEventFreeString;

        /// <summary>
        /// Reads the native result as a null-terminated UTF-16 string; Marshal.PtrToStringUni
        /// returns null when the pointer is IntPtr.Zero.
        /// </summary>
        public string ErrorAsString(EventError error)
        {
            var ptr = FsEventErrorAsString(error);
            return Marshal.PtrToStringUni(ptr);
        }

        public void Dispose()
        {
            if (_isDisposed)
            {
                return;
            }
            _isDisposed = true;

            _loader.Dispose();
        }

        /// <summary>
        /// Every export is resolved here in declaration order, so each later call goes through a
        /// delegate that is already bound.
        /// </summary>
        public EventsDll()
        {
            _loader = new Utils.DllLoader(DllName32, DllName64, true);

            // Export names mostly follow FsEvent_<Name>; FsEventRecord_SetProperty is the only one
            // with a different prefix.
            FsEventCreate = _loader.ResolveFunction<FsEventCreatePtr>("FsEvent_Create");
            FsEventSetProperty = _loader.ResolveFunction<FsEventSetPropertyPtr>("FsEvent_SetProperty");
            FsEventCreateRecord = _loader.ResolveFunction<FsEventCreateRecordPtr>("FsEvent_CreateRecord");
            FsEventRecordSetProperty = _loader.ResolveFunction<FsEventRecordSetPropertyPtr>("FsEventRecord_SetProperty");
            FsEventAddRecord = _loader.ResolveFunction<FsEventAddRecordPtr>("FsEvent_AddRecord");
            FsEventSetAction = _loader.ResolveFunction<FsEventSetActionPtr>("FsEvent_SetAction");
            FsEventSetTimestamps = _loader.ResolveFunction<FsEventSetTimestampsPtr>("FsEvent_SetTimestamps");
            FsEventSetExpiration = _loader.ResolveFunction<FsEventSetExpirationPtr>("FsEvent_SetExpiration");
            FsEventAddEvent = _loader.ResolveFunction<FsEventAddEventPtr>("FsEvent_AddEvent");
            // The field is named FsEventAddAll, but it is bound to the FsEvent_AddEventAll export.
            FsEventAddAll = _loader.ResolveFunction<FsEventAddEventAllPtr>("FsEvent_AddEventAll");
            FsEventUpdateEvent = _loader.ResolveFunction<FsEventUpdateEventPtr>("FsEvent_UpdateEvent");
            FsEventLoadEvent = _loader.ResolveFunction<FsEventLoadEventPtr>("FsEvent_LoadEvent");
            FsEventFree = _loader.ResolveFunction<FsEventFreePtr>("FsEvent_Free");
            FsEventFreeRecord = _loader.ResolveFunction<FsEventFreeRecordPtr>("FsEvent_FreeRecord");
            FsEventErrorAsString = _loader.ResolveFunction<FsEventErrorAsStringPtr>("FsEvent_ErrorAsString");
            FsEventOpenListNS = _loader.ResolveFunction<FsEventOpenListNSPtr>("FsEvent_OpenListNS");
            FsEventOpenListElevatedNS = _loader.ResolveFunction<FsEventOpenListElevatedNSPtr>("FsEvent_OpenListElevatedNS");
            FsEventCloseList = _loader.ResolveFunction<FsEventCloseListPtr>("FsEvent_CloseList");
            FsEventGetEvents = _loader.ResolveFunction<FsEventGetEventsPtr>("FsEvent_GetEvents");
            FsEventMakeFilter = _loader.ResolveFunction<FsEventMakeFilterPtr>("FsEvent_MakeFilter");
            FsEventFilterAddSidCondition = _loader.ResolveFunction<FsEventFilterAddSidConditionPtr>("FsEvent_FilterAddSidCondition");
            FsEventFilterAddExpirationCondition = _loader.ResolveFunction<FsEventFilterAddExpirationConditionPtr>("FsEvent_FilterAddExpirationCondition");
            FsEventFilterAddCategoryCondition = _loader.ResolveFunction<FsEventFilterAddCategoryConditionPtr>("FsEvent_FilterAddCategoryCondition");
            FsEventFreeFilter = _loader.ResolveFunction<FsEventFreeFilterPtr>("FsEvent_FreeFilter");
            FsEventDeleteAllEventsNS = _loader.ResolveFunction<FsEventDeleteAllEventsNSPtr>("FsEvent_DeleteAllEventsNS");
            FsEventFreeString = _loader.ResolveFunction<FsEventFreeStringPtr>("FsEvent_FreeString");
        }
    }
}

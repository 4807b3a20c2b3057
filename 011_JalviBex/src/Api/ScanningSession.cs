/*
 * Wraps a native scanning API in a session that launches and cancels scan tasks and turns the
 * native callbacks into .NET events. Each request gets a process-wide ID that is sent to the
 * native side as user data and used as the key in a shared dictionary, which every callback
 * consults under one lock before raising an event. The session key's pinned UTF-8 bytes and the
 * callback delegates are placed in a parameter structure when the session is built. Start
 * registers the request before the native launch call and unregisters it if that call fails. The
 * completion callback removes the entry, and disposal clears them all.
 */
using JalviBex.Base;
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Runtime.Serialization.Json;
using System.Text;
using System.Threading;

namespace JalviBex.Api
{
    /// <summary>
    /// Keeps the key both as a string and as a pinned UTF-8 byte array, so it can be handed to
    /// native code as a fixed address or used as text through the implicit conversions below.
    /// </summary>
    internal sealed class ScanningSessionKey : IDisposable
    {
        private volatile bool _disposed;
        private GCHandle _handle;
        private readonly string _strKey;

        public ScanningSessionKey(string strKey)
        {
            _strKey = strKey;
            // Pinning stops the garbage collector from moving the byte array, so the address
            // returned by Handle stays valid until Dispose frees the handle.
            _handle = GCHandle.Alloc(Encoding.UTF8.GetBytes(strKey), GCHandleType.Pinned);
            _disposed = false;
        }

        /// <summary>
        /// Frees the pinned buffer if the owner never called Dispose; the _disposed flag makes a
        /// second call a no-op.
        /// </summary>
        ~ScanningSessionKey()
        {
            Dispose();
        }


        public void Dispose()
        {
            if (_disposed)
                return;

            _disposed = true;

            if (_handle.IsAllocated)
                _handle.Free();
        }

        /// <summary>
        /// Once Dispose has freed the handle, AddrOfPinnedObject throws InvalidOperationException,
        /// so the key must not be converted to a pointer after disposal.
        /// </summary>
        public IntPtr Handle => _handle.AddrOfPinnedObject();

        public static implicit operator IntPtr(ScanningSessionKey value)
        {
            return value.Handle;
        }
        public override string ToString()
        {
            return _strKey;
        }

        public static implicit operator string(ScanningSessionKey value)
        {
            return value.ToString();
        }
    }

    public class ScanningSession : IDisposable
    {
        /// <summary>
        /// Declaration order gives Infection 0, Progress 1 and Failure 2, and TaskEventHandler
        /// compares the native notification ID against these values; reordering the members would
        /// change which handler branch runs.
        /// </summary>
        private enum TaskNotificationType : uint
        {
            Infection, Progress, Failure
        }
        
        private readonly SpApi _spApi;
        private readonly ScanningSessionKey _key;

        /// <summary>
        /// Maps the request ID sent as native user data to the request object; the callbacks use it
        /// to find the request, and entries live from launch until completion or disposal.
        /// </summary>
        private readonly Dictionary<IntPtr, IScanRequest> _requests;

        /// <summary>
        /// Guards _requests and IsDisposed, and is held while events are raised, so Dispose on
        /// another thread waits for a running handler to return.
        /// </summary>
        private readonly object _lock = new object();

        /// <summary>
        /// Held in a field so the callback delegates it references stay reachable for as long as
        /// the session object does.
        /// </summary>
        private SpApiDll.ScanningSessionParams _scanningParams;

        public bool IsDisposed { get; private set; }

        /// <summary>
        /// Static, so IDs are unique across all sessions in the process. Interlocked.Increment
        /// returns 1 on the first call, so the first ID is 1, and the value wraps to negative after
        /// int.MaxValue.
        /// </summary>
        private static int _requestIdCounter = 0;
        private IntPtr GetNextRequestID()
        {
            int id = Interlocked.Increment(ref _requestIdCounter);
            return new IntPtr(id);
        }


        private void AddRequest(IScanRequest request)
        {
            // Dictionary.Add throws ArgumentException if the ID is already present.
            lock (_lock) { _requests.Add(request.RequestId, request); }
        }

        private bool RemoveRequest(IntPtr requestId)
        {
            bool success = false;
            lock (_lock) { success = _requests.Remove(requestId); }
            return success;
        }


        private bool ExistsRequest(IntPtr requestId)
        {
            bool success = false;
            lock (_lock) { success = _requests.ContainsKey(requestId); }
            return success;
        }


        public ScanningSession(SpApi spApi)
        {
            IsDisposed = false;
            _requests = new Dictionary<IntPtr, IScanRequest>();
            _spApi = spApi;
            Guid key = Guid.NewGuid();
            _key = new ScanningSessionKey(key.ToString());

            _scanningParams = new SpApiDll.ScanningSessionParams();
            // Stores the marshaled size of the structure in its own size field before the
            // structure is passed to native code.
            _scanningParams.StructSize = (uint)Marshal.SizeOf(_scanningParams);
            _scanningParams.Key = _key;
            _scanningParams.Callbacks = new SpApiDll.ScanningSessionCallbacks()
            {
                OnTaskAccepted = TaskAcceptedHandler,
                OnTaskCompleted = TaskCompletedHandler,
                OnTaskEvent = TaskEventHandler
            };
        }

        ~ScanningSession()
        {
            Dispose(false);
        }

        /// <summary>
        /// Throws ObjectDisposedException after disposal, and otherwise lets the exceptions from
        /// the connection and status checks propagate. On success the request is tracked until its
        /// completion callback arrives.
        /// </summary>
        public void Start(IScanRequest request)
        {
            if (IsDisposed)
                throw new ObjectDisposedException("ScanningSession");

            _spApi.CheckConnectedStatus();

            // CreateScanningSession is called with the same parameters on every Start, before the
            // request is given its session key and ID.
            _spApi.CheckStatus(_spApi._dll.CreateScanningSession(_spApi._handle, ref _scanningParams));

            request.Session = _key;
            request.RequestId = GetNextRequestID();

            using (SpApi.Utf8String jsonString = new SpApi.Utf8String(request.ToJson()))
            {
                var requestParams = new SpApiDll.LaunchTaskParams();
                requestParams.StructSize = (uint)Marshal.SizeOf(requestParams);
                requestParams.jsonString = jsonString;
                requestParams.userData = request.RequestId;

                IntPtr requestAddr = IntPtr.Zero;
                bool success = false;

                try
                {
                    // The request is registered before the native launch so that a callback raised
                    // before ExecuteCommand returns can still find it by its ID.
                    AddRequest(request);
                    
                    // The parameters are copied into unmanaged memory because ExecuteCommand takes
                    // a raw pointer plus a byte length. The fDeleteOld argument is false because
                    // the block is freshly allocated.
                    requestAddr = Marshal.AllocHGlobal(Marshal.SizeOf(requestParams));
                    Marshal.StructureToPtr(requestParams, requestAddr, false);
                    _spApi.CheckStatus(_spApi._dll.ExecuteCommand(_spApi._handle, SpApiDll.ControlId.LaunchNewTask, requestAddr, (uint)Marshal.SizeOf(requestParams)));
                    success = true;
                }
                finally
                {
                    if (requestAddr != IntPtr.Zero)
                    {
                        Marshal.FreeHGlobal(requestAddr);
                    }
                    // success stays false if allocation, marshaling or CheckStatus throws, so the
                    // request is dropped from the map and no later callback will raise events for
                    // it.
                    if (!success)
                        RemoveRequest(request.RequestId);
               
                }
            }
        }

        /// <summary>
        /// Sends a separate cancel request that names the target by its TaskId. That value is set
        /// only by TaskAcceptedHandler, so cancelling before the task is accepted sends whatever
        /// TaskId the request already holds.
        /// </summary>
        public void Cancel(IScanRequest request)
        {
            if (IsDisposed)
                throw new ObjectDisposedException("ScanningSession");

            CancelScanRequest cancelRequest = new CancelScanRequest();
            cancelRequest.Session = _key;
            cancelRequest.RequestId = GetNextRequestID();
            cancelRequest.TaskId = request.TaskId;

            using (SpApi.Utf8String jsonString = new SpApi.Utf8String(cancelRequest.ToJson()))
            {
                var requestParams = new SpApiDll.LaunchTaskParams();
                requestParams.StructSize = (uint)Marshal.SizeOf(requestParams);
                requestParams.jsonString = jsonString;
                requestParams.userData = cancelRequest.RequestId;

                IntPtr requestAddr = IntPtr.Zero;
                bool success = false;

                try
                {
                    // The cancel request is tracked under its own new ID, so callbacks addressed
                    // to it go through the same lookup as scan requests.
                    AddRequest(cancelRequest);

                    requestAddr = Marshal.AllocHGlobal(Marshal.SizeOf(requestParams));
                    Marshal.StructureToPtr(requestParams, requestAddr, false);
                    _spApi.CheckStatus(_spApi._dll.ExecuteCommand(_spApi._handle, SpApiDll.ControlId.CancelTask, requestAddr, (uint)Marshal.SizeOf(requestParams)));
                    success = true;
                }
                finally
                {
                    if (requestAddr != IntPtr.Zero)
                    {
                        Marshal.FreeHGlobal(requestAddr);
                    }
                    if (!success)
                        RemoveRequest(cancelRequest.RequestId);

                }
            }
        }

        public void Dispose()
        {
            Dispose(true);
        }

        /// <summary>
        /// When called from the finalizer (disposing false), this returns at once and releases
        /// nothing; the key's own finalizer then frees its pinned buffer.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposing)
                return;

            // Setting IsDisposed under the lock means a callback either finishes before disposal
            // or sees the flag and returns without raising an event.
            lock (_lock)
            {
                if (!IsDisposed)
                {
                    IsDisposed = true;
                    _spApi._dll.DisposeScanningSession(_spApi._handle, _key);
                    _key.Dispose();
                    _requests.Clear();
                }
            }
        }

        public event EventHandler<StartEventArgs> OnStarted;
        public event EventHandler<CompleteEventArgs> OnFinished;
        public event EventHandler<ProgressEventArgs> OnProgress;
        public event EventHandler<InfectionEventArgs> OnInfectionFound;
        public event EventHandler<ScanFailedEventArgs> OnScanFailed;

        

        // callbacks

        private void TaskAcceptedHandler(IntPtr handle, uint taskId, IntPtr userData)
        {
            lock (_lock)
            {
                IScanRequest scanRequest = null;
                if (IsDisposed ||
                     _spApi._handle != handle ||
                    !_requests.TryGetValue(userData, out scanRequest))
                    return;

                if (scanRequest == null)
                    return; //should not happen

                scanRequest.TaskId = taskId;

                StartEventArgs eventArgs = new StartEventArgs();
                eventArgs.TaskId = taskId;

                OnStarted?.Invoke(this, eventArgs);
            }
        }

        private void TaskCompletedHandler(IntPtr handle, uint taskId, IntPtr userData, SpApiDll.TaskCompletionStatus status, IntPtr meta)
        {

            // The UTF-8 metadata is converted to a string before the lock is taken, so the native
            // pointer is only read during the callback itself.
            string resultJson = SpApi.StringFromUtf8(meta);

            lock (_lock)
            {
                // RemoveRequest takes _lock again on the same thread, which Monitor allows. A
                // false result means the ID is unknown or was already completed, so at most one
                // OnFinished is raised per request.
                if (IsDisposed || !RemoveRequest(userData))
                    return;

                CompleteEventArgs args = new CompleteEventArgs();

                ScanCompletedEvent result;
                using (MemoryStream ms = new MemoryStream(Encoding.UTF8.GetBytes(resultJson)))
                {
                    var dataContractJsonSerializer = new DataContractJsonSerializer(typeof(ScanCompletedEvent));
                    result = dataContractJsonSerializer.ReadObject(ms) as ScanCompletedEvent;
                }

                args.TaskId = taskId;
                args.Status = result.Status;

                // When statistics are present they supply the counts. Otherwise the infected count
                // fills both count fields and the archive nesting depth is copied instead of
                // CompleteStatus.
                if (result.Statistics != null)
                {
                    args.CompleteStatus = result.Statistics.CompleteStatus;
                    args.InfectionCount = result.Statistics.InfectionCount;
                    args.TotalFileCount = result.Statistics.TotalFileCount;
                }
                else
                {
                    args.CompleteStatus = 0;
                    args.InfectionCount = result.Infected;
                    args.TotalFileCount = result.Infected;      // yes, we don't get this info in this case
                    args.ArchiveNestedDepth = result.ArchiveNestedDepth;
                }

                OnFinished?.Invoke(this, args);
            }
        }

        /// <summary>
        /// Deserializes the JSON metadata into a type chosen by notification kind and raises the
        /// matching event. Unknown request IDs and notification IDs outside 0 to 2 raise nothing.
        /// </summary>
        private void TaskEventHandler(IntPtr handle, uint taskId, uint notificationId, IntPtr jsonMeta, IntPtr userData, IntPtr extraData, uint extraDataSize)
        {
            string jsonResult = SpApi.StringFromUtf8(jsonMeta);

            lock (_lock)
            {
                IScanRequest scanRequest = null;
                if (IsDisposed ||
                    !_requests.TryGetValue(userData, out scanRequest))
                    return;

                if (scanRequest == null)
                    return;

                if ((TaskNotificationType)notificationId == TaskNotificationType.Infection)
                {
                    InfectionEvent result;

                    using (MemoryStream ms = new MemoryStream(Encoding.UTF8.GetBytes(jsonResult)))
                    {
                        var dataContractJsonSerializer = new DataContractJsonSerializer(typeof(InfectionEvent));
                        result = dataContractJsonSerializer.ReadObject(ms) as InfectionEvent;
                    }

                    InfectionEventArgs args = new InfectionEventArgs();
                    args.TaskId = taskId;
                    args.InfectionName = result.InfectionName;
                    // A Virus family overrides the reported type, so family Virus yields
                    // InfectionType.Virus whatever InfectionType the JSON carries.
                    args.InfectionType = (result.InfectionFamily == InfectionFamilyType.Virus) ? InfectionType.Virus : result.InfectionType;
                    args.AppliedAction = result.AppliedAction;
                    args.RecommendedAction = result.RecommendedAction;
                    // Only the exact value 1 maps to true; 0, 2 or any other number gives false.
                    args.Systemwide = result.Systemwide == 1;
                    args.QuarantineId = result.QuarantineId;
                    args.ProcessId = result.ProcessId;
                    args.UserSessionId = result.UserSessionId;
                    // If the object properties are missing, ObjType falls back to 0 and ObjRef and
                    // SHA1 to empty strings, so handlers never receive null for these fields.
                    args.ObjType = (result.ObjectProperties != null) ? (ScanObjectType)result.ObjectProperties.ObjType : (ScanObjectType)0;
                    args.ObjRef = (result.ObjectProperties != null && result.ObjectProperties.ObjRef != null) ? result.ObjectProperties.ObjRef : "";
                    args.SHA1 = (result.ObjectProperties != null && result.ObjectProperties.SHA1 != null) ? result.ObjectProperties.SHA1 : "";

                    OnInfectionFound?.Invoke(this, args);
                }
                else if ((TaskNotificationType)notificationId == TaskNotificationType.Failure)
                {
                    ScanFailedEvent result;

                    using (MemoryStream ms = new MemoryStream(Encoding.UTF8.GetBytes(jsonResult)))
                    {
                        var dataContractJsonSerializer = new DataContractJsonSerializer(typeof(ScanFailedEvent));
                        result = dataContractJsonSerializer.ReadObject(ms) as ScanFailedEvent;
                    }

                    ScanFailedEventArgs args = new ScanFailedEventArgs();

                    args.TaskId = taskId;
                    args.Error = result.Error;
                    args.FmError = result.FmError;
                    args.EngineId = result.EngineId;
                    args.Engine = result.Engine;
                    args.ObjType = (result.ObjectProperties != null) ? (ScanObjectType)result.ObjectProperties.ObjType : (ScanObjectType)0;
                    args.ObjRef = (result.ObjectProperties != null && result.ObjectProperties.ObjRef != null) ? result.ObjectProperties.ObjRef : "";
                    args.SHA1 = (result.ObjectProperties != null && result.ObjectProperties.SHA1 != null) ? result.ObjectProperties.SHA1 : "";
                    OnScanFailed?.Invoke(this, args);
                }
                else if ((TaskNotificationType)notificationId == TaskNotificationType.Progress)
                {
                    // extend with every new type of scan request which supports progress callbacks
                    if (scanRequest is SystemScanRequest)
                    {
                        SystemScanEvent result;

                        using (MemoryStream ms = new MemoryStream(Encoding.UTF8.GetBytes(jsonResult)))
                        {
                            var dataContractJsonSerializer = new DataContractJsonSerializer(typeof(SystemScanEvent));
                            result = dataContractJsonSerializer.ReadObject(ms) as SystemScanEvent;
                        }

                        ProgressEventArgs args = new ProgressEventArgs();

                        args.TaskId = taskId;
                        args.TotalFileCount = result.Statistics.TotalFileCount;
                        args.InfectionCount = result.Statistics.InfectionCount;
                        // The system-scan path takes the current name from the object properties,
                        // while the file path below takes it from the statistics block.
                        args.CurrentFilename = result.ObjectProperties.ObjRef;
                        args.ScannedPercentage = result.Statistics.ScannedPercentage;

                        OnProgress?.Invoke(this, args);

                    }
                    else if (scanRequest is FileScanRequest || scanRequest is MmfScanRequest)
                    {
                        FileScanEvent result;

                        using (MemoryStream ms = new MemoryStream(Encoding.UTF8.GetBytes(jsonResult)))
                        {
                            var dataContractJsonSerializer = new DataContractJsonSerializer(typeof(FileScanEvent));
                            result = dataContractJsonSerializer.ReadObject(ms) as FileScanEvent;
                        }


                        ProgressEventArgs args = new ProgressEventArgs();

                        args.TaskId = taskId;
                        args.SpywareCount = result.Statistics.SpywareCount;
                        args.TotalFileCount = result.Statistics.TotalFileCount;
                        args.InfectionCount = result.Statistics.InfectionCount;
                        args.CurrentFilename = result.Statistics.FullFilename;
                        args.ScannedPercentage = result.Statistics.ScannedPercentage;

                        OnProgress?.Invoke(this, args);
                    }
                }
            }
        }
    }
}

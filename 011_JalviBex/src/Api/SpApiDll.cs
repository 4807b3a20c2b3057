/*
 * Loads the scanning platform's native library and binds each FSSP_ export to a typed StdCall
 * delegate field while the object is constructed, so callers invoke the fields directly. The
 * nested delegates, structs and enums mirror the native C signatures. Most strings cross as raw
 * pointers that the caller marshals, every struct is packed with no padding, and all but the two
 * callback tables begin with a StructSize field. InitializeScanningPlatformContext yields an
 * IntPtr context handle through its out parameter. CreateScanningSession, ExecuteCommand and the
 * exclusion calls each take an IntPtr handle first. ExecuteCommand picks a command by ControlId
 * and reads its struct from a pointer and a byte size.
 */
using System;
using System.Runtime.InteropServices;
using JalviBex.Utils;

namespace JalviBex.Api
{
    internal sealed class SpApiDll : IDisposable
    {
        /// <summary>
        /// A field initializer runs before the constructor body, so the loader already exists when
        /// the constructor resolves exports. Both file names are handed to the loader unchanged,
        /// and choosing between them is left to the loader.
        /// </summary>
        private readonly DllLoader _loader = new DllLoader(DllName32, DllName64);

        /// <summary>
        /// These are constants, so the field initializer above can use them even though they are
        /// declared after it.
        /// </summary>
        private const string DllName32 = "spapi32.dll";
        private const string DllName64 = "spapi64.dll";

        /// <summary>
        /// Version number of the native interface this binding is written for. Nothing in this
        /// class compares it with what QueryApiVersion returns.
        /// </summary>
        public const uint ApiVersion = 2;

        /// <summary>
        /// Resolves every export eagerly, so callers never look up names themselves. Each string
        /// must match the exported name exactly, and the type argument fixes the signature used to
        /// call it; a mismatched delegate type corrupts the call rather than failing at compile
        /// time.
        /// </summary>
        public SpApiDll()
        {
            QueryApiVersion = _loader.ResolveFunction<QueryApiVersionPtr>("FSSP_QueryApiVersion");
            InitializeScanningPlatformContext = _loader.ResolveFunction<InitializeScanningPlatformContextPtr>("FSSP_InitializeScanningPlatformContext");
            UninitializeScanningPlatformContext = _loader.ResolveFunction<UninitializeScanningPlatformContextPtr>("FSSP_UninitializeScanningPlatformContext");
            QueryUserData = _loader.ResolveFunction<QueryUserDataPtr>("FSSP_QueryUserData");
            FreeMemory = _loader.ResolveFunction<FreeMemoryPtr>("FSSP_FreeMemory");
            QuerySettingValue = _loader.ResolveFunction<QuerySettingValuePtr>("FSSP_QuerySettingValue");
            GetSettingString = _loader.ResolveFunction<GetSettingStringPtr>("FSSP_GetSettingString");
            GetSettingInt = _loader.ResolveFunction<GetSettingIntPtr>("FSSP_GetSettingInt");
            SetSettingValue = _loader.ResolveFunction<SetSettingValuePtr>("FSSP_SetSettingValue");
            SetSettingString = _loader.ResolveFunction<SetSettingStringPtr>("FSSP_SetSettingString");
            SetSettingInt = _loader.ResolveFunction<SetSettingIntPtr>("FSSP_SetSettingInt");
            SetSettingMultiString = _loader.ResolveFunction<SetSettingMultiStringPtr>("FSSP_SetSettingMultiString");

            UpdateChannelSubscription = _loader.ResolveFunction<UpdateChannelSubscriptionPtr>("FSSP_UpdateChannelSubscription");
            StopSdk = _loader.ResolveFunction<StopSdkPtr>("FSSP_StopSDK");
            StartSdk = _loader.ResolveFunction<StartSdkPtr>("FSSP_StartSDK");
            QuerySdkStarted = _loader.ResolveFunction<QuerySdkStartedPtr>("FSSP_QuerySDKStarted");
            CreateScanningSession = _loader.ResolveFunction<CreateScanningSessionPtr>("FSSP_CreateScanningSession");
            DisposeScanningSession = _loader.ResolveFunction<DisposeScanningSessionPtr>("FSSP_DisposeScanningSession");
            ExecuteCommand = _loader.ResolveFunction<ExecuteCommandPtr>("FSSP_ExecuteCommand");
            // Binds the same FSSP_ExecuteCommand export a second time, with a signature that takes
            // SettingsChangedCallbacksCommand by ref. The marshaller then copies that struct and
            // converts its delegate for the call, whereas ExecuteCommand takes every command as a
            // raw pointer plus a size that the caller must prepare in unmanaged memory.
            ExecuteCommandSettingCallback = _loader.ResolveFunction<ExecuteCommandSettingCallbackPtr>("FSSP_ExecuteCommand");
            UpdateEnginesConfig = _loader.ResolveFunction<UpdateEnginesConfigPtr>("FSSP_UpdateEnginesConfig");

            // All three exclusion delegates use CharSet.Unicode, so the path is sent as a UTF-16
            // string pointer. QueryExclusion returns its answer through an out bool.
            AddExclusion = _loader.ResolveFunction<AddExclusionPtr>("FSSP_AddExclusion");
            RemoveExclusion = _loader.ResolveFunction<RemoveExclusionPtr>("FSSP_RemoveExclusion");
            QueryExclusion = _loader.ResolveFunction<QueryExclusionPtr>("FSSP_QueryExclusion");
        }

        /// <summary>
        /// Hands all cleanup to the loader. The delegate fields were resolved through it and are
        /// not cleared here.
        /// </summary>
        public void Dispose()
        {
            _loader.Dispose();
        }

        public readonly QueryApiVersionPtr QueryApiVersion;
        /// <summary>
        /// The caller fills StructSize, ApiVersion, Params, UserData and both connection callbacks
        /// in InitParams and passes the struct by ref. The context handle comes back through the
        /// out parameter, and the returned status reports success or failure.
        /// </summary>
        public readonly InitializeScanningPlatformContextPtr InitializeScanningPlatformContext;
        public readonly UninitializeScanningPlatformContextPtr UninitializeScanningPlatformContext;
        /// <summary>
        /// Takes the context handle and returns a pointer. The InitParams.UserData comment ties it
        /// to the value supplied at initialization.
        /// </summary>
        public readonly QueryUserDataPtr QueryUserData;
        public readonly FreeMemoryPtr FreeMemory;
        /// <summary>
        /// Every settings delegate takes the setting name as a raw IntPtr, so the caller allocates
        /// and frees the name text, and none of them takes the context handle. QuerySettingValue
        /// and GetSettingString hand text back through an out IntPtr. SetSettingString marshals its
        /// value as UTF-16 because of CharSet.Unicode, and SetSettingInt passes a pointer to its
        /// int through ref.
        /// </summary>
        public readonly QuerySettingValuePtr QuerySettingValue;
        public readonly GetSettingStringPtr GetSettingString;
        public readonly GetSettingIntPtr GetSettingInt;
        public readonly SetSettingValuePtr SetSettingValue;
        public readonly SetSettingStringPtr SetSettingString;
        public readonly SetSettingIntPtr SetSettingInt;
        public readonly SetSettingMultiStringPtr SetSettingMultiString;
        /// <summary>
        /// Takes only a pointer to the configuration text and no context handle.
        /// </summary>
        public readonly UpdateChannelSubscriptionPtr UpdateChannelSubscription;
        /// <summary>
        /// StopSdk and StartSdk take no arguments and report only a status.
        /// </summary>
        public readonly StopSdkPtr StopSdk;
        public readonly StartSdkPtr StartSdk;
        /// <summary>
        /// The out bool uses default bool marshalling, a 4-byte Win32 BOOL in which any nonzero
        /// value reads as true.
        /// </summary>
        public readonly QuerySdkStartedPtr QuerySdkStarted;
        /// <summary>
        /// Takes the context handle and ScanningSessionParams by ref. The marshaller turns the
        /// three callback delegates into function pointers for the call but does not keep the
        /// delegates alive, so the caller must hold references to them for as long as the platform
        /// may call back; otherwise the garbage collector can reclaim them.
        /// </summary>
        public readonly CreateScanningSessionPtr CreateScanningSession;
        /// <summary>
        /// Takes an IntPtr key, the same type as ScanningSessionParams.Key, and returns no status.
        /// </summary>
        public readonly DisposeScanningSessionPtr DisposeScanningSession;
        /// <summary>
        /// controlId selects the command, data points to the matching struct in unmanaged memory,
        /// and dataSize gives its byte size. For example, LaunchTaskParams with Pack 1 on 64-bit is
        /// 4 + 8 + 8 + 4 + 8 = 32 bytes.
        /// </summary>
        public readonly ExecuteCommandPtr ExecuteCommand;
        public readonly ExecuteCommandSettingCallbackPtr ExecuteCommandSettingCallback;
        /// <summary>
        /// Takes the context handle and a pointer to configuration text.
        /// </summary>
        public readonly UpdateEnginesConfigPtr UpdateEnginesConfig;
        public readonly AddExclusionPtr AddExclusion;
        public readonly RemoveExclusionPtr RemoveExclusion;
        public readonly QueryExclusionPtr QueryExclusion;

        /// <summary>
        /// Members without explicit values count up from the previous one, so Unknown is -1, DoneOk
        /// 0, Failed 1 and Canceled 2. OnTaskCompletedHandler receives the value as an int-sized
        /// argument.
        /// </summary>
        public enum TaskCompletionStatus
        {
            Unknown = -1,
            DoneOk,
            Failed,
            Canceled
        }

        #region Callbacks

        // ReSharper disable InconsistentNaming

        // void (*_FSSP_OnConnect)(FSSP_Handle);
        // void (*_FSSP_OnDisconnect)(FSSP_Handle);
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        public delegate void OnConnectionHandler(
        [In]IntPtr handle);

        // void (*_FSSP_OnTaskAccepted)(FSSP_Handle handle, UInt32 taskId, void* userData);
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        public delegate void OnTaskAcceptedHandler(
            [In]IntPtr handle,
            [In]uint taskId,
            [In]IntPtr userData);

        // void (*_FSSP_OnTaskEvent)(FSSP_Handle handle, UInt32 taskId, UInt32 notifId, const char* jsonMeta, void* userData, void* extraData, UInt32 extraSize);
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        public delegate void OnTaskEventHandler(
            [In]IntPtr handle,
            [In]uint taskId,
            [In]uint notificationId,
            [In]IntPtr jsonMeta,  // String 
            [In]IntPtr userData,
            [In]IntPtr extraData,
            [In]uint extraDataSize); 

        // void (*_FSSP_OnTaskCompleted)(FSSP_Handle handle, UInt32 taskId, void* userData, FSSP_TaskCompletionStatus status, const char* jsonMeta);
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        public delegate void OnTaskCompletedHandler(
            [In]IntPtr handle,
            [In]uint taskId,
            [In]IntPtr userData,
            [In]TaskCompletionStatus status,
            [In]IntPtr meta);  // String

        // void (*_FSSP_OnOasAlert)(FSSP_Handle handle, const char* jsonMeta, void* userData, void* extraData, UInt32 extraSize);
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        public delegate void OnOasAlertHandler(
            [In]IntPtr handle,
            [In]IntPtr jsonMeta,   // String
            [In]IntPtr userData,
            [In]IntPtr extraData,
            [In]uint extraDataSize); 

        // void (*_FSSP_OnSettingChanged)(FSSP_Handle handle, void* userData, const char* jsonData);
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        public delegate void OnSettingChangedHandler(
            [In]IntPtr handle,
            [In]IntPtr userData,
            [In]IntPtr jsonData);   // String
        #endregion Callbacks

        // _FSSP_InitializeScanningPlatformContext
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        public delegate SpApiStatus InitializeScanningPlatformContextPtr(
            [In]ref InitParams initParams,
            out IntPtr handler);

        // _FSSP_UninitializeScanningPlatformContext
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        public delegate void UninitializeScanningPlatformContextPtr(
            [In]IntPtr handler);

        // _FSSP_QueryApiVersion
        [UnmanagedFunctionPointer(CallingConvention.StdCall, CharSet = CharSet.Unicode)]
        public delegate uint QueryApiVersionPtr();

        // _FSSP_QueryUserData
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        public delegate IntPtr QueryUserDataPtr(
            [In]IntPtr handler);

        // _FSSP_FreeMemory
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        public delegate void FreeMemoryPtr(
            [In]IntPtr handler,
            [In]IntPtr data);

        // _FSSP_QuerySettingValue
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        public delegate SpApiStatus QuerySettingValuePtr(
            [In]IntPtr name,
            out IntPtr json);

        // _FSSP_GetSettingString
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        public delegate SpApiStatus GetSettingStringPtr(
            [In]IntPtr name,
            out IntPtr json);

        // _FSSP_GetSettingInt
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        public delegate SpApiStatus GetSettingIntPtr(
            [In]IntPtr name,
            out int value);

        // _FSSP_SetSettingValue
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        public delegate SpApiStatus SetSettingValuePtr(
            [In]IntPtr name,
            [In]IntPtr value);

        // _FSSP_SetSettingString
        [UnmanagedFunctionPointer(CallingConvention.StdCall, CharSet = CharSet.Unicode)]
        public delegate SpApiStatus SetSettingStringPtr(
            [In]IntPtr name,
            [In]string value);

        // _FSSP_SetSettingInt
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        public delegate SpApiStatus SetSettingIntPtr(
            [In]IntPtr name,
            [In]ref int value);

        // FSSP_SetSettingMultiString
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        public delegate SpApiStatus SetSettingMultiStringPtr(
            [In]IntPtr name,
            [In]IntPtr multiString);

        // _FSSP_UpdateChannelSubscription
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        public delegate SpApiStatus UpdateChannelSubscriptionPtr(
            [In]IntPtr config);  // String

        // _FSSP_StopSDK
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        public delegate SpApiStatus StopSdkPtr();

        // _FSSP_StartSDK
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        public delegate SpApiStatus StartSdkPtr();

        // _FSSP_QuerySDKStarted
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        public delegate SpApiStatus QuerySdkStartedPtr(
            out bool isStarted);

        // _FSSP_CreateScanningSession
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        public delegate SpApiStatus CreateScanningSessionPtr(
            IntPtr handle,
            ref ScanningSessionParams scanningParams);

        // _FSSP_DisposeScanningSession
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        public delegate void DisposeScanningSessionPtr(
            IntPtr handle,
            IntPtr key);

        // _FSSP_ExecuteCommand
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        public delegate SpApiStatus ExecuteCommandPtr(
            [In]IntPtr handle,
            [In]ControlId controlId,
            [In]IntPtr data, // Var-Type
            [In]uint dataSize);

        // _FSSP_ExecuteCommand
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        public delegate SpApiStatus ExecuteCommandSettingCallbackPtr(
            [In]IntPtr handle,
            [In]ControlId controlId,
            ref SettingsChangedCallbacksCommand data,
            [In]uint dataSize);

        // _FSSP_UpdateEnginesConfig
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        public delegate SpApiStatus UpdateEnginesConfigPtr(
            [In]IntPtr handler,
            [In]IntPtr config);  // String

        // _FSSP_AddExclusion
        [UnmanagedFunctionPointer(CallingConvention.StdCall, CharSet = CharSet.Unicode)]
        public delegate SpApiStatus AddExclusionPtr(
            [In]IntPtr handle,
            [In]string path);

        // _FSSP_RemoveExclusion
        [UnmanagedFunctionPointer(CallingConvention.StdCall, CharSet = CharSet.Unicode)]
        public delegate SpApiStatus RemoveExclusionPtr(
            [In]IntPtr handle,
            [In]string path);

        // _FSSP_QueryExclusion
        [UnmanagedFunctionPointer(CallingConvention.StdCall, CharSet = CharSet.Unicode)]
        public delegate SpApiStatus QueryExclusionPtr(
            [In]IntPtr handler,
            [In]string path,
            out bool isExcluded);

        #region Structures

        /// <summary>
        /// Both slots use OnConnectionHandler, so connect and disconnect share one signature. When
        /// the struct is marshalled, each delegate becomes a function pointer, and the managed
        /// delegates must stay referenced elsewhere while the native side can still call them.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct InitCallbacks
        {
            // Callback called by the SDK when a connection to SP Agent
            // has been established.
            public OnConnectionHandler OnConnect; //_FSSP_OnConnect

            // Callback called by the SDK when a connection to SP Agent
            // has been lost. All connection spaced sessions should be
            // disposed by the client and re-initialized if the SDK client
            // would like to continue the connection.
            public OnConnectionHandler OnDisconnect; //_FSSP_OnDisconnect
        }

        /// <summary>
        /// With Pack 1 there is no padding, so Marshal.SizeOf gives 4 + 4 + 8 + 8 + 16 = 40 bytes
        /// on 64-bit and 4 + 4 + 4 + 4 + 8 = 24 on 32-bit. Setting StructSize from that call yields
        /// those numbers.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct InitParams
        {
            // goes first
            public uint StructSize; //  FSSP_U32       StructSize;

            // in json
            public uint ApiVersion; //  FSSP_U32       ApiVersion;

            // Custom parameters
            public IntPtr Params; //                   FSSP_String    Params;

            // User data pointer will be returned by the FSSP_QueryUserData call
            public IntPtr UserData;

            // Function pointers to callbacks.
            public InitCallbacks Callbacks;
        }

        /// <summary>
        /// Three function-pointer slots in this fixed order, which is 24 bytes on 64-bit and 12 on
        /// 32-bit. Their JSON metadata arrives as raw pointers, so handlers read the text
        /// themselves.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct ScanningSessionCallbacks
        {
            // Callback that will be executed when the task is accepted by platform
            public OnTaskAcceptedHandler OnTaskAccepted; //           _FSSP_OnTaskAccepted

            // Callback that will be executed when the task is completed (we can close task instance here).
            public OnTaskCompletedHandler OnTaskCompleted; //          _FSSP_OnTaskCompleted

            // Callback that will be executed when any task event (event may be considered as "progress update")
            public OnTaskEventHandler OnTaskEvent; //              _FSSP_OnTaskEvent
        }

        /// <summary>
        /// Marshal.SizeOf gives 4 + 8 + 24 = 36 bytes on 64-bit and 4 + 4 + 12 = 20 on 32-bit. Pack
        /// 1 places Key at offset 4, directly after StructSize.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct ScanningSessionParams
        {
            // goes first
            public uint StructSize; //  FSSP_U32       StructSize;
            /// <summary>
            /// Raw pointer supplied by the caller. DisposeScanningSession takes an IntPtr key of
            /// the same type.
            /// </summary>
            public IntPtr Key; //IntPtr
            public ScanningSessionCallbacks Callbacks; //           _FSSP_ScanningSessionCallbacks
        }

        /// <summary>
        /// No delegate here takes this struct directly. It reaches the platform only when copied
        /// into unmanaged memory and passed to ExecuteCommand as data, together with its size of 32
        /// bytes on 64-bit or 20 on 32-bit.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct LaunchTaskParams
        {
            // goes first
            public uint StructSize; // FSSP_U32

            // json string which describes the task
            public IntPtr jsonString;

            // Any extra buffer (text, picture, etc)  (If unused, pass 0/null)
            public IntPtr extraData;

            // Size of the extra buffer data  (If unused, pass 0/null)
            public uint extraDataSize;

            // user data which will be returned on the task callback
            public IntPtr userData;
        }

        /// <summary>
        /// Uses pointer fields rather than strings, so the caller allocates InputJson and reads
        /// OutputJson itself. The struct is 20 bytes on 64-bit and 12 on 32-bit.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct QueryInformationCommand
        {
            // goes first
            public uint StructSize; // FSSP_U32

            public IntPtr InputJson;

            // # FSSP_String InputJson; [dang "std::string"] 
            public IntPtr OutputJson; // # FSSP_String OutputJson; [dang "std::string"]				
        }

        /// <summary>
        /// Has the same field layout as QueryInformationCommand, but as a separate type paired with
        /// ControlId.QueryUpdateInformation.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct QueryUpdateInformationCommand
        {
            // goes first
            public uint StructSize; // FSSP_U32

            public IntPtr InputJson;

            // # FSSP_String InputJson; [dang "std::string"] 
            public IntPtr OutputJson; // # FSSP_String OutputJson; [dang "std::string"]				
        }

        /// <summary>
        /// A size field plus one text pointer, 12 bytes on 64-bit and 8 on 32-bit.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct ModifySpSettingsCommand
        {
            // goes first
            public uint StructSize; // FSSP_U32

            public IntPtr JsonString;
        }

        /// <summary>
        /// BlobData and BlobDataSize describe a binary buffer and its byte length alongside the
        /// JSON. The struct is 4 + 8 + 8 + 4 = 24 bytes on 64-bit.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct PropagateCustomEventCommand
        {
            // goes first
            public uint StructSize; // FSSP_U32

            public IntPtr InputJson;
            public IntPtr BlobData;
            public uint BlobDataSize;
        }

        /// <summary>
        /// When the struct is marshalled, the alert delegate becomes a function pointer, so the
        /// delegate must stay referenced after ExecuteCommand returns for as long as alerts can
        /// arrive.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct SetOasCallbacksCommand
        {
            // goes first
            public uint StructSize; // FSSP_U32

            // Alert callback
            public OnOasAlertHandler OnAlertNotification;

            public IntPtr UserData;
        }

        /// <summary>
        /// Same layout as ModifySpSettingsCommand: a size field followed by one text pointer.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct ChangeSettingsSubscriptionCommand
        {
            // goes first
            public uint StructSize; // FSSP_U32

            public IntPtr JsonString;
        }

        /// <summary>
        /// The only command with its own ExecuteCommand binding, ExecuteCommandSettingCallback,
        /// which passes it by ref. As with the other callback structs, OnSettingChanged must stay
        /// referenced after the call.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct SettingsChangedCallbacksCommand
        {
            // goes first

            public uint StructSize; // FSSP_U32

            // Settings have changed notification callback
            public OnSettingChangedHandler OnSettingChanged;

            public IntPtr UserData;
        }

        #endregion Structures

        #region Enums

        /// <summary>
        /// These explicit uint values are what ExecuteCommand sends, so they must keep matching the
        /// native numbering. Ids 0 to 9 have the same values as FsSpCtrlId; ResetCounters and
        /// TelemetryUpstream exist only here.
        /// </summary>
        public enum ControlId : uint
        {
            //
            // Scan related
            //
            LaunchNewTask = 0,
            SetOasCallback = 1, // Keep for legacy compliancy
            //
            // SP Configuration
            //
            ModifySpSettings = 2,
            ChangeSettingsSubscription = 3,
            SetSettingsChangedCallback = 4,
            QueryInformation = 5,
            /// <summary>
            /// FsSpCtrlId documents the data for this id as the UInt32 task id.
            /// </summary>
            CancelTask = 6,
            PropagateCustomEvent = 7,
            /// <summary>
            /// FsSpCtrlId pairs this id with its SetOasCallbacks struct, whose shape
            /// SetOasCallbacksCommand repeats.
            /// </summary>
            SetOasCallback2 = 8,
            QueryUpdateInformation = 9,
            /// <summary>
            /// No command struct in this class is shaped for this id or for TelemetryUpstream.
            /// </summary>
            ResetCounters = 10,
            TelemetryUpstream = 11
        }

        /// <summary>
        /// Numbered 0 to 3 like Api.Action up to Rename. Action.Block, whose value is 4, has no
        /// counterpart here.
        /// </summary>
        public enum ScanAction : uint
        {
            None = 0,
            Disinfect = 1,
            Delete = 2,
            Rename = 3
        }

        #endregion Enums

    }
}

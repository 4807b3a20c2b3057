/*
 * Binds a native IPC library at runtime and exposes its exports as typed delegates, which
 * IpcClient uses to send and IpcServer uses to listen and answer. The constructor resolves all
 * fourteen exports up front through one DllLoader, which stays alive until Dispose. Each native
 * status code passes through CheckErrorCode, which turns every failure into a managed exception.
 * Send options travel to native code as a SendOptions struct passed by reference. Messages are
 * opaque native handles that are created, queried and deleted through the message functions.
 */
using System;
using System.Runtime.InteropServices;
using JalviBex.Utils;

namespace JalviBex.Api
{
    internal sealed class IpcDll : IDisposable
    {
        /// <summary>
        /// The field order and the 8-byte packing must match the native struct, because the library
        /// reads it by layout and not by name.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 8)]
        public struct SendOptions
        {
            /// <summary>
            /// Callers set this to Marshal.SizeOf of this struct, presumably so the native side can
            /// tell how much of the struct it was given.
            /// </summary>
            public IntPtr StructSize;
            /// <summary>
            /// Milliseconds; IpcClient truncates the TimeSpan here, so a 1.5 ms timeout becomes 1,
            /// and PostMessage passes 0.
            /// </summary>
            public UInt32 Timeout;
            /// <summary>
            /// A bool field marshals as a 4-byte Win32 BOOL by default, which this layout relies
            /// on.
            /// </summary>
            public bool   AllowImpersonation;
            /// <summary>
            /// Native handle of a running IpcServer for socket reuse, or zero when there is none.
            /// </summary>
            public IntPtr ServerInfo;
            /// <summary>
            /// IpcClient passes the cancellation token's wait handle here and holds a reference on
            /// it until the send returns.
            /// </summary>
            public IntPtr StopEvent;
            public bool   PostMessage;
        }

        // Function pointer types with "__stdcall" calling convention
        [UnmanagedFunctionPointer(CallingConvention.StdCall, CharSet = CharSet.Unicode)]
        public delegate IpcErrorCode SendPtr(string nameSpace, string serverChannel, IpcChannelOwner owner, Int32 messageType,
            [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 4)] byte[] data, IntPtr dataSize,
            IntPtr message, ref SendOptions options);

        /// <summary>
        /// Takes a channel name and an owner, and answers whether a server is currently listening
        /// on that channel.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.StdCall, CharSet = CharSet.Unicode)]
        public delegate bool IsServerRunningPtr(string nameSpace, string channelName, IpcChannelOwner owner);
        
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        public delegate IntPtr CreateMessagePtr();

        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        public delegate void DeleteMessagePtr(IntPtr message);

        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        public delegate UInt32 MessageGetReturnCodePtr(IntPtr message);

        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        public delegate IntPtr MessageGetResponsePtr(IntPtr message, out IntPtr responseSize);

        [UnmanagedFunctionPointer(CallingConvention.StdCall, CharSet = CharSet.Unicode)]
        public delegate IpcErrorCode RunServerPtr(out IntPtr handle, string nameSpace, string channelName, IpcServerAccess accessMask,
            ServerCallback serverCallback, IntPtr callbackContext, IntPtr options);

        /// <summary>
        /// Called from native code for each incoming message; its return value becomes the response
        /// result code, so IpcServer must keep this delegate referenced while the server runs.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        public delegate UInt32 ServerCallback(Int32 messageType,
            [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 2)] byte[] data, IntPtr dataSize,
            IntPtr message, IntPtr context);

        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        public delegate IpcErrorCode StopServerPtr(IntPtr handle);

        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        public delegate void MessageSetResponsePtr(IntPtr message, [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 2)] byte[] responseData, IntPtr responseDataSize);

        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        public delegate IntPtr MessageGetSenderChannelPtr(IntPtr message);

        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        public delegate Int32 MessageIsClientAdminPtr(IntPtr message);

        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        public delegate Int32 MessageIsClientCurrentUserPtr(IntPtr message);

        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        public delegate IntPtr MessageGetClientImpersonationTokenPtr(IntPtr message);

        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        public delegate UInt32 MessageGetClientProcessIdPtr(IntPtr message);

        // Declare Dynamic Methods
        public readonly SendPtr Send;
        public readonly IsServerRunningPtr IsServerRunning;

        public readonly CreateMessagePtr CreateMessage;
        public readonly DeleteMessagePtr DeleteMessage;
        public readonly MessageGetReturnCodePtr MessageGetReturnCode;
        public readonly MessageGetResponsePtr MessageGetResponse;

        public readonly RunServerPtr RunServer;
        public readonly StopServerPtr StopServer;

        public readonly MessageSetResponsePtr MessageSetResponse;
        public readonly MessageGetSenderChannelPtr MessageGetSenderChannel;
        public MessageIsClientAdminPtr MessageIsClientAdmin;
        public readonly MessageIsClientCurrentUserPtr MessageIsClientCurrentUser;
        public readonly MessageGetClientImpersonationTokenPtr MessageGetClientImpersonationToken;
        public readonly MessageGetClientProcessIdPtr MessageGetClientProcessId;

        /// <summary>
        /// Owns the loaded library, and every delegate below points into it.
        /// </summary>
        private readonly DllLoader _loader;

        private const string _dllName64 = "fs_ccf_ipc_64.dll";
        private const string _dllName32 = "fs_ccf_ipc_32.dll";

        /// <summary>
        /// Success returns without throwing, Timeout, InvalidParameter and Cancelled map to the
        /// standard .NET exceptions, and any other code, for example NoSuchChannel, throws
        /// IpcException with the message "Error: NoSuchChannel".
        /// </summary>
        public static void CheckErrorCode(IpcErrorCode code)
        {
            switch (code)
            {
                case IpcErrorCode.Success:
                    return;

                case IpcErrorCode.Timeout: throw new TimeoutException("IPC operation timed out");
                case IpcErrorCode.InvalidParameter: throw new ArgumentException("Invalid IPC parameter");
                case IpcErrorCode.Cancelled: throw new OperationCanceledException("IPC operation cancelled");

                default: throw new IpcException(code);
            }
        }

        public IpcDll()
        {
            // The two names give the 32-bit and 64-bit builds of the library; the final argument
            // is passed as true.
            _loader = new DllLoader(_dllName32, _dllName64, true);

            // Each lookup gives the plain export name and the x86 stdcall decorated name, whose
            // suffix is the byte count of the arguments: eight 4-byte arguments give @32.
            Send = _loader.ResolveFunction<SendPtr>("FsIPC_Send", "_FsIPC_Send@32");
            IsServerRunning = _loader.ResolveFunction<IsServerRunningPtr>("FsIPC_IsServerRunning", "_FsIPC_IsServerRunning@12");

            CreateMessage = _loader.ResolveFunction<CreateMessagePtr>("FsIPC_CreateMessage", "_FsIPC_CreateMessage@0");
            DeleteMessage = _loader.ResolveFunction<DeleteMessagePtr>("FsIPC_DeleteMessage", "_FsIPC_DeleteMessage@4");
            MessageGetReturnCode = _loader.ResolveFunction<MessageGetReturnCodePtr>("FsIPC_MessageGetReturnCode", "_FsIPC_MessageGetReturnCode@4");
            MessageGetResponse = _loader.ResolveFunction<MessageGetResponsePtr>("FsIPC_MessageGetResponse", "_FsIPC_MessageGetResponse@8");
            // Seven arguments, each 4 bytes on x86, give the @28 suffix.
            RunServer = _loader.ResolveFunction<RunServerPtr>("FsIPC_RunServer", "_FsIPC_RunServer@28");
            StopServer = _loader.ResolveFunction<StopServerPtr>("FsIPC_StopServer", "_FsIPC_StopServer@4");

            MessageSetResponse = _loader.ResolveFunction<MessageSetResponsePtr>("FsIPC_MessageSetResponse", "_FsIPC_MessageSetResponse@12");
            MessageGetSenderChannel = _loader.ResolveFunction<MessageGetSenderChannelPtr>("FsIPC_MessageGetSenderChannel", "_FsIPC_MessageGetSenderChannel@4");
            MessageIsClientAdmin = _loader.ResolveFunction<MessageIsClientAdminPtr>("FsIPC_MessageIsClientAdmin", "_FsIPC_MessageIsClientAdmin@4");
            MessageIsClientCurrentUser = _loader.ResolveFunction<MessageIsClientCurrentUserPtr>("FsIPC_MessageIsClientCurrentUser", "_FsIPC_MessageIsClientCurrentUser@4");
            MessageGetClientImpersonationToken = _loader.ResolveFunction<MessageGetClientImpersonationTokenPtr>("FsIPC_MessageGetClientImpersonationToken", "_FsIPC_MessageGetClientImpersonationToken@4");
            MessageGetClientProcessId = _loader.ResolveFunction<MessageGetClientProcessIdPtr>("FsIPC_MessageGetClientProcessId", "_FsIPC_MessageGetClientProcessId@4");
        }

        /// <summary>
        /// IpcServer stops its native server before calling this, so no callback arrives through a
        /// delegate into a released library.
        /// </summary>
        public void Dispose()
        {
            _loader.Dispose();
        }
    }
}

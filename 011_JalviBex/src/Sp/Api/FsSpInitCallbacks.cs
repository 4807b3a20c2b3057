using System.Runtime.InteropServices;

namespace JalviBex.Sp.Api
{
    /// <summary>
    /// These delegates become native function pointers. Keep them referenced for as long as the
    /// engine may call them, or garbage collection leaves dangling pointers.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct FsSpInitCallbacks
    {
        // Callback called by the SDK when a connection to SP Agent
        // has been established.
        public OnConnectCb OnConnect; //_FSSP_OnConnect

        // Callback called by the SDK when a connection to SP Agent
        // has been lost. All connection spaced sessions should be
        // disposed by the client and re-initialized if the SDK client
        // would like to continue the connection.
        public OnDisconnectCb OnDisconnect; //_FSSP_OnDisconnect
    }
}

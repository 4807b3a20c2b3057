using System.Runtime.InteropServices;

namespace JalviBex.Sp.Api
{
    /// <summary>
    /// Native order is accepted, completed, event. Every delegate must stay referenced while the
    /// session can raise callbacks.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct FsSpScanningSessionCallbacks
    {
        // Callback that will be executed when the task is accepted by platform
        public OnTaskAcceptedCb OnTaskAccepted; //           _FSSP_OnTaskAccepted

        // Callback that will be executed when the task is completed (we can close task instance here).
        public OnTaskCompletedCb OnTaskCompleted; //          _FSSP_OnTaskCompleted

        // Callback that will be executed when any task event (event may be considered as "progress update")
        public OnTaskEventCb OnTaskEvent; //              _FSSP_OnTaskEvent
    }
}

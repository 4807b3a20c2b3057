/*
 * Defines what progress subscribers receive: a delegate and an argument class whose properties
 * only this assembly sets. It also holds the callback's result and reason codes, and
 * ProgressStatus, which mirrors the native status block field by field at fixed byte offsets.
 */
using System.Runtime.InteropServices;

namespace JalviBex.Api
{
    public delegate void ProgressEvent(ProgressEventArgs e);

    public class ProgressEventArgs
    {
        public AuaCommunicationStatus Status { get; internal set; }
        public int Progress { get; internal set; }
        public string Name { get; internal set; }
        public AuaCommunicationFailureReason FailureReason { get; internal set; }
    }

    public enum ProgressResult
    {
        Ok = 0,
        Connecting = 1,
        Failure = 2,
        StatusPKG = 4
    }

    public enum ProgressResultReason
    {
        Ok = 0,
        DNSFailure = 1,
        ConnectionRefused = 2,
        ConnectionLost = 3,
        DiskFull = 4,
        IOError = 5,
        ServerError = 6,
        UnspecifiedError = 250
    }

    [StructLayout(LayoutKind.Explicit)]
    internal struct ProgressStatus
    {
        [FieldOffset(0)]
        public int Size;
        [FieldOffset(4)]
        public AuaAppStatus AppStatus;
        [FieldOffset(8)]
        public AuaCommunicationStatus CommunicationStatus;
        /// <summary>
        /// An 80-character inline string from offset 12, so the next field starts at 92.
        /// </summary>
        [FieldOffset(12), MarshalAs(UnmanagedType.ByValTStr,  SizeConst = 80)]
        public string DownloadName;
        [FieldOffset(92)]
        public int DownloadSize;
        [FieldOffset(96)]
        public int DownloadProgress;
        [FieldOffset(100)]
        public int DownloadType;
        /// <summary>
        /// FailureReason and SuspendedReason share offset 104: the same four bytes read as either
        /// enum.
        /// </summary>
        [FieldOffset(104)]
        public AuaCommunicationFailureReason FailureReason;
        [FieldOffset(104)]
        public AuaCommunicationSuspendedReason SuspendedReason;
        [FieldOffset(108)]
        public int NextCheckTime;
    };
}

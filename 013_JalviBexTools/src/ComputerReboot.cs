using NLog;

namespace JalviBex.Tools
{
    /// <summary>
    /// Class for handling computer reboot.
    /// </summary>
    public static class ComputerReboot
    {
        private const uint SHTDN_REASON_MAJOR_APPLICATION = 0x00040000;
        private const uint SHTDN_REASON_MAJOR_SYSTEM = 0x00050000;

        private const uint SHTDN_REASON_MINOR_INSTALLATION = 0x00000002;
        private const uint SHTDN_REASON_FLAG_PLANNED = 0x80000000;

        private const uint SHTDN_REASON_MINOR_SECURITY = 0x00000013;
        private const uint SHTDN_REASON_MINOR_UNSTABLE = 0x00000006;

        /// <summary>
        /// Enumerates the known reason codes for a computer reboot.
        /// </summary>
        public enum Reason
        {
            /// <summary>
            /// Tells that machine is restarting because of software update.
            /// </summary>
            Update,

            /// <summary>
            /// Tells that machine is restarting because of malware.
            /// </summary>
            Malware,

            /// <summary>
            /// Tells that machine is restarting because of malfunction.
            /// </summary>
            Malfunction,

            /// <summary>
            /// Tells that machine is restarting on a planned request of the application.
            /// </summary>
            Planned
        }

        /// <summary>
        /// Returns false without rebooting when the process cannot hold SeShutdownPrivilege.
        /// </summary>
        public static bool Reboot(Reason reason)
        {
            // The privilege object is disposed when the block ends, after the reboot request is
            // issued.
            using (var shutdownPrivilege = new Privilege("SeShutdownPrivilege"))
            {
                if (shutdownPrivilege.HasPrivilege)
                {
                    var reasonCode = GetReasonCode(reason);
                    
                    return NativeMethods.ExitWindowsEx(NativeMethods.EWX_REBOOT, reasonCode);
                }
            }

            return false;
        }

        /// <summary>
        /// Combines shutdown reason flags so the event log records why the restart happened. Any
        /// value outside the enum yields 0.
        /// </summary>
        private static uint GetReasonCode(Reason reason)
        {
            uint reasonCode = 0;

            switch (reason)
            {
                // planned rebooting because of update
                case Reason.Update:
                    reasonCode = SHTDN_REASON_FLAG_PLANNED | SHTDN_REASON_MAJOR_APPLICATION | SHTDN_REASON_MINOR_INSTALLATION;
                    break;

                // unplanned rebooting because of malware
                case Reason.Malware:
                    // The planned flag is left out, so malware and malfunction reboots are
                    // recorded as unplanned.
                    reasonCode = SHTDN_REASON_MAJOR_SYSTEM | SHTDN_REASON_MINOR_SECURITY;
                    break;

                // unplanned rebooting because of malfunction
                case Reason.Malfunction:
                    reasonCode = SHTDN_REASON_MAJOR_APPLICATION | SHTDN_REASON_MINOR_UNSTABLE;
                    break;

                // planned rebooting requested by the application
                case Reason.Planned:
                    reasonCode = SHTDN_REASON_FLAG_PLANNED | SHTDN_REASON_MAJOR_APPLICATION;
                    break;
            }

            return reasonCode;
        }
    }
}

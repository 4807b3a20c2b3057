/*
 * Builds system scan parameters. The base class receives the command name "scan", and
 * PrepareParams converts the progress interval and the action into a serialized Params object.
 */
using System;
using System.Runtime.Serialization;

namespace JalviBex.Api
{
    [DataContract]
    public sealed class SystemScanRequest : ScanRequest<SystemScanRequest.Params>
    {
        public TimeSpan ProgressInterval { get; set; } = TimeSpan.FromSeconds(1);

        public SystemScanRequest()
            : base("scan")
        { }

        public Action Action { get; set; } = Action.None;

        /// <summary>
        /// The interval is truncated to whole milliseconds and cast to int, so the default of one
        /// second is sent as prgrs 1000. Action is sent as its enum number.
        /// </summary>
        protected override Params PrepareParams()
        {
            return new Params
			{
				ProgressInterval = (int)ProgressInterval.TotalMilliseconds,
                Action = (int) Action
			};
        }

        [DataContract]
        public class Params
        {
            [DataMember(Name = "prgrs")]
            public int ProgressInterval;

            [DataMember(Name = "action")]
            public int Action;

            /// <summary>
            /// Mode and EngineFlags are readonly fields, so every request serializes the same
            /// values for them.
            /// </summary>
            [DataMember(Name = "mode")]
            public readonly string Mode = "sysscan";

            [DataMember(Name = "efl")]
            public readonly int EngineFlags = 0x10200;
        }
    }
}

using System.Runtime.Serialization;

namespace JalviBex.Api
{
    /// <summary>
    /// Cancels the task whose id is in TaskId.
    /// </summary>
    [DataContract]
    internal sealed class CancelScanRequest : ScanRequest<CancelScanRequest.Params>
    {
        /// <summary>
        /// The base receives the command name "cancel".
        /// </summary>
        public CancelScanRequest()
            : base("cancel")
        { }

        protected override Params PrepareParams()
        {
            return new Params
            {
                TaskId = _taskId
            };
        }

        [DataContract]
        public class Params
        {
            /// <summary>
            /// Sent as "tskid" on the wire; renaming the field does not change that name.
            /// </summary>
            [DataMember(Name = "tskid")]
            public uint TaskId;
        }
    }
}

/*
 * Request that checks trust for one file. It uses the same "scan" command as the system scan but
 * sends mode "trustcheck" together with the path. FilePath defaults to empty and is copied
 * unchanged into Params.
 */
using System.Runtime.Serialization;

namespace JalviBex.Api
{
    [DataContract]
    public sealed class TrustCheckRequest : ScanRequest<TrustCheckRequest.Params>
    {
        public string FilePath { get; set; } = "";

        public TrustCheckRequest()
            : base("scan")
        { }

        protected override Params PrepareParams()
        {
            return new Params
            {
                File = FilePath
            };
        }

        [DataContract]
        public class Params
        {
            [DataMember(Name = "mode")]
            public readonly string Mode = "trustcheck";

            [DataMember(Name ="file")]
            public string File = "";
        }
    }
}

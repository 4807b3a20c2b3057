using System.Runtime.Serialization;

namespace JalviBex.Api
{
    /// <summary>
    /// Scan of a file; its progress comes as a FileScanEvent.
    /// </summary>
    [DataContract]
    public sealed class FileScanRequest : ScanRequest<FileScanRequest.Params>
    {
        public FileScanRequest()
            : base("scan")
        { }

        [DataContract]
        public class Params
        {
        }
    }

    /// <summary>
    /// Scan of a memory-mapped file; its progress comes as a FileScanEvent.
    /// </summary>
    [DataContract]
    public sealed class MmfScanRequest : ScanRequest<MmfScanRequest.Params>
    {
        public MmfScanRequest()
            : base("scan")
        { }

        [DataContract]
        public class Params
        {
        }
    }
}

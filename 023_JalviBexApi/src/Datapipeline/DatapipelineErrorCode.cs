namespace JalviBex.Api
{
    /// <summary>
    /// Result of a telemetry send. The three success names are the one code 0 under the names the
    /// callers use; any other number is the library's own failure code.
    /// </summary>
    public enum DatapipelineErrorCode
    {
        SUCCESSFUL = 0,
        Success = SUCCESSFUL,
        NoError = SUCCESSFUL,
        Unknown = 1
    }

    public enum DatapipelineErrorCategory
    {
        API
    }

    /// <summary>
    /// Error details sent along with an event; serialized to JSON with these field names.
    /// </summary>
    public class DatapipelineErrorData
    {
        public DatapipelineErrorCategory category;
        public string code;
        public string reason;
    }
}

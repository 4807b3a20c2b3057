namespace JalviBex.Api
{
    /// <summary>
    /// Result of a telemetry send: SUCCESSFUL is 0; any other number is the library's own failure code.
    /// </summary>
    public enum DatapipelineErrorCode
    {
        SUCCESSFUL = 0,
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

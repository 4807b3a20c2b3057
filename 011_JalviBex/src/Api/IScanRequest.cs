/*
 * Contract for a scan request: its JSON form plus its task, request and session ids.
 */
using System;

namespace JalviBex.Api
{
    public interface IScanRequest
    {
        string ToJson();

        uint TaskId { get; set; }

        IntPtr RequestId { get; set; }
        string Session { get; set; }
    }
}

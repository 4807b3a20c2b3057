using System.Collections.Generic;

namespace JalviBex.Api.EventInternal
{
    /// <summary>
    /// One row of an event's table: field name to value.
    /// </summary>
    public class EventRecord
    {
        public IDictionary<string, string> Records { get; } = new Dictionary<string, string>();
    }
}

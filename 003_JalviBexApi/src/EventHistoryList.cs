using System.Collections.Generic;

namespace JalviBex.Api
{
    /// <summary>
    /// One page of events as the event store returns it in JSON: Offset and Count describe this
    /// page, Total the full result.
    /// </summary>
    public class EventHistoryList
    {
        public int Total { get; set; }

        public int Count { get; set; }

        public int Offset { get; set; }

        public IReadOnlyList<EventHistoryListItem> Data { get; set; }
    }

    /// <summary>
    /// One stored event. Parameters fill the %n% placeholders of the title; Table holds the rows
    /// of the details table.
    /// </summary>
    public class EventHistoryListItem
    {
        public string Name { get; set; }

        public long BeginTime { get; set; }

        public EventCategory Category { get; set; }

        public EventImportance Importance { get; set; }

        public IReadOnlyDictionary<string, string> Parameters { get; set; }

        public IReadOnlyList<IReadOnlyDictionary<string, string>> Table { get; set; }

        public string Sid { get; set; }

        public int RefId { get; set; }

        public EventHistoryListItemAction Action { get; set; }
    }

    public class EventHistoryListItemAction
    {
        public EventActionType Type { get; set; }

        public string Context { get; set; }

        public string Parameters { get; set; }
    }
}

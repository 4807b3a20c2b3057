using System;

namespace JalviBex.Api
{
    /// <summary>
    /// One change notification of the event list. Event and UiEvent stay null for DeleteAll.
    /// </summary>
    public class EventHistoryEventArgs : EventArgs
    {
        public EventHistoryListItem Event { get; set; }

        public UIEvent UiEvent { get; set; }

        public EventHistoryCallbackHint Hint { get; set; }
    }
}

namespace JalviBex.Api
{
    /// <summary>
    /// The action attached to an event when it is written: its type, flags, context (for example
    /// a link) and parameter.
    /// </summary>
    public class EventAction
    {
        public EventAction(EventActionType type, EventActionFlags flags, string context, string parameter)
        {
            Type = type;
            Flags = flags;
            Context = context;
            Parameter = parameter;
        }

        public EventActionType Type { get; private set; }

        public EventActionFlags Flags { get; private set; }

        public string Context { get; private set; }

        public string Parameter { get; private set; }
    }
}

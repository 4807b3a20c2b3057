using System;

namespace JalviBex.Api
{
    public enum UserTaskError
    {
        NoError = 0
    }

    public class UserTaskEventsArgs : EventArgs
    {
        public UserTaskList TaskList { get; set; }
    }

    /// <summary>
    /// The task list sent with a notification, read from a JSON object.
    /// </summary>
    public class UserTaskList
    {
    }
}

using Newtonsoft.Json;

namespace JalviBex.Settings.UI.ViewModel
{
    /// <summary>
    /// Structure of the automated tasks from settings API
    /// </summary>
    public class AutomatedTask
    {
        /// <summary>
        /// ID, unique
        /// </summary>
        [JsonProperty("id")]
        public string Id { get; set; } = string.Empty;

        /// <summary>
        /// Should the task be run?
        /// </summary>
        [JsonProperty("active")]
        public bool Active { get; set; }

        /// <summary>
        /// Type of the task
        /// </summary>
        [JsonProperty("task")]
        public AutomatedTaskType Task { get; set; } = new AutomatedTaskType();

        /// <summary>
        /// User-defined description for the task.
        /// </summary>
        [JsonProperty("description")]
        public string Description { get; set; } = string.Empty;

        /// <summary>
        /// Defines when the task is scheduled to be run
        /// </summary>
        [JsonProperty("schedule")]
        public string Schedule { get; set; } = string.Empty;

        /// <summary>
        /// Should we start this task when it can run. See setting windows.advanced_scheduler.tasks.default_start_when_available for definition.
        /// </summary>
        [JsonProperty("start_when_available")]
        public bool StartWhenAvailable { get; set; }

        /// <summary>
        /// Should we remove this task after successfull execution. See setting windows.advanced_scheduler.tasks.default_remove_after_execution for definition.
        /// </summary>
        [JsonProperty("remove_after_execution")]
        public bool RemoveAfterExecution { get; set; }

        /// <summary>
        /// For example, a task named "x" with schedule "0 3 * * *" gives "x [0 3 * * *]".
        /// </summary>
        public override string ToString()
        {
            return string.Format("{0} [{1}]", this.Task, this.Schedule);
        }
    }
}

using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using JalviBex.Api;
using JalviBex.Settings.Model;

namespace JalviBex.Settings.UI.ViewModel
{
    /// <summary>
    /// Mirrors the two task lists from settings into one observable collection that the grid binds
    /// to.
    /// </summary>
    public class AutomatedTasksSettingsModel : SettingsModel
    {
        private LocalizationHelper _localizationHelper;
        private enum ExecutionTimeStorage
        {
            Last,
            Next
        }
        /// <summary>
        /// Per task setting prefixes; the task id is appended, so a change to any task's time
        /// arrives as a name with this prefix.
        /// </summary>
        private const string _lastExecutionTimestampSetting = "local.windows.advanced_scheduler.tasks.last_execution_time.";
        private const string _nextExecutionTimestampSetting = "local.windows.advanced_scheduler.tasks.next_execution_time.";

        /// <summary>
        /// WPF representation of the automated tasks list provided by settings
        /// </summary>
        public ObservableCollection<Task> Tasks { get; } = new ObservableCollection<Task>();

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="settings">Settings to read the automated tasks from</param>
        /// <param name="localizationHelper">Helper used to localize the task texts</param>
        public AutomatedTasksSettingsModel(ISettings settings, LocalizationHelper localizationHelper) : base(settings)
        {
            _localizationHelper = localizationHelper;
            UpdateAutomatedTasks();
        }

        /// <summary>
        /// Whether the functionality is enabled or not
        /// </summary>
        [SettingName("windows.advanced_scheduler.enabled", Listen = true)]
        public bool AutomatedTasksEnabled
        {
            get { return GetPropertySettingValue<bool>(); }
            set
            {
                SetPropertySettingValue(value);
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Raw automated tasks list provided by settings
        /// </summary>
        [SettingName("windows.advanced_scheduler.tasks", Listen = true)]
        public List<AutomatedTask> AutomatedTasks => GetPropertySettingValue<List<AutomatedTask>>();

        /// <summary>
        /// Raw local automated tasks list provided by settings
        /// </summary>
        [SettingName("windows.advanced_scheduler.local_tasks", Listen = true)]
        public List<AutomatedTask> LocalAutomatedTasks => GetPropertySettingValue<List<AutomatedTask>>();

        /// <summary>
        /// Protection state of the computer.
        /// </summary>
        [SettingName("status.windows.av.computer_security_protection_status", Listen = true)]
        public string ProtectionState => GetPropertySettingValue<string>();

        /// <summary>
        /// Returns true if there are no tasks to show or the functionality is disabled
        /// </summary>
        public bool NoTasks => Tasks.Count == 0 || !AutomatedTasksEnabled;

        /// <summary>
        /// Unix timestamp of the last run, or 0 when the setting is absent.
        /// </summary>
        internal long GetLastRun(AutomatedTask task)
        {
            var lastExecutionTimeSetting = this.GetExecutionTimeSettingName(task.Id, ExecutionTimeStorage.Last);
            return Settings.GetValue(lastExecutionTimeSetting, 0L);
        }

        /// <summary>
        /// Unix timestamp of the next run, or 0 when it is not known; Task treats 0 as "not
        /// available".
        /// </summary>
        internal long GetNextScheduledTime(AutomatedTask task)
        {
            var nextExecutionTimeSetting = this.GetExecutionTimeSettingName(task.Id, ExecutionTimeStorage.Next);
            return Settings.GetValue(nextExecutionTimeSetting, 0L);
        }

        string GetExecutionTimeSettingName(string taskId, ExecutionTimeStorage type)
        {
            switch (type)
            {
                case ExecutionTimeStorage.Last:
                    return _lastExecutionTimestampSetting + taskId;
                case ExecutionTimeStorage.Next:
                    return _nextExecutionTimestampSetting + taskId;
                default:
                    return null;
            }
        }

        /// <summary>
        /// Update local VM structures after setting value has been changed
        /// </summary>
        /// <param name="settingName">Setting full name</param>
        protected override void OnSettingChanged(string settingName)
        {
            // Ignores notifications without a name.
            if (String.IsNullOrEmpty(settingName))
            {
                return;
            }

            // Time changes rebuild the whole list, because Task copies the timestamps once at
            // construction and never rereads them.
            if (settingName.StartsWith(_lastExecutionTimestampSetting, StringComparison.Ordinal) ||
                settingName.StartsWith(_nextExecutionTimestampSetting, StringComparison.Ordinal))
            {
                UpdateAutomatedTasks();
            }

            // Not an else branch of the time check, so each change runs through both tests, but a
            // name matches at most one of them.
            if (settingName == GetSettingName(nameof(AutomatedTasks)) ||
                settingName == GetSettingName(nameof(LocalAutomatedTasks)))
            {
                UpdateAutomatedTasks();
                RaisePropertyChanged("NoTasks"); // Because binding seems not to be able to observe nested observable collections
            }
            else if (settingName == GetSettingName(nameof(AutomatedTasksEnabled)))
            {
               // Enabling or disabling rebuilds Tasks, then NoTasks is refreshed.
               UpdateAutomatedTasks();
               RaisePropertyChanged("NoTasks");
            }
        }

        /// <summary>
        /// Updates the automated tasks list of WPF observable collection
        /// </summary>
        protected void UpdateAutomatedTasks()
        {
            // Cleared first so that disabling the feature leaves an empty list and every rebuild
            // starts from scratch.
            Tasks.Clear();

            if (!AutomatedTasksEnabled)
            {
                return;
            }
            // Shared tasks come before local ones, and no duplicate ids are removed between the
            // two lists.
            AddTaskToObservableTasks(AutomatedTasks, Tasks);
            AddTaskToObservableTasks(LocalAutomatedTasks, Tasks);
        }

        protected void AddTaskToObservableTasks(List<AutomatedTask> source, ObservableCollection<Task> dest)
        {
            // A missing settings list counts as empty.
            if (source == null || dest == null)
            {
                return;
            }

            foreach (var task in source)
            {
                // Inactive tasks are neither shown nor subscribed to.
                if (task.Active)
                {
                    dest.Add(new Task(this, task, _localizationHelper));
                    // Subscribing per task lets time changes reach OnSettingChanged for ids that
                    // are not known until the list is read.
                    SubscribeForChanges(this.GetExecutionTimeSettingName(task.Id, ExecutionTimeStorage.Next));
                    SubscribeForChanges(this.GetExecutionTimeSettingName(task.Id, ExecutionTimeStorage.Last));
                }
            }
        }
    }
}

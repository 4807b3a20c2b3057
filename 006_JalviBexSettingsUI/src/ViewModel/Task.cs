using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Linq;
using JalviBex.Wpf.Converters;

namespace JalviBex.Settings.UI.ViewModel
{
    /// <summary>
    /// Work structure to the automated tasks list
    /// </summary>
    public class Task
    {
        /// <summary>
        /// Raw task name kept for TaskParameter, while Type holds the localized text.
        /// </summary>
        private string taskName = string.Empty;

        /// <summary>
        /// Task type in string form
        /// </summary>
        public string Type { get; set; } = string.Empty;

        /// <summary>
        /// Task type parameters
        /// </summary>
        [SuppressMessage("Microsoft.Performance", "CA1819", Justification = "Mutable is OK")]
        public List<string> Parameters { get; } = new List<string>();

        /// <summary>
        /// User-defined description for the task.
        /// </summary>
        public string Description { get; set; } = string.Empty;

        /// <summary>
        /// Defines when the task is scheduled to be run
        /// </summary>
        public string Schedule { get; set; } = string.Empty;

        /// <summary>
        /// When the task should be started
        /// </summary>
        public bool StartWhenAvailable { get; set; } = true;

        /// <summary>
        /// Task parameters "explained"
        /// </summary>
        public ObservableCollection<TaskParameter> TaskParameters { get; } = new ObservableCollection<TaskParameter>();

        // Remove minutes and seconds if schedule is not special
        private string RemoveMinutesAndSeconds(string schedule)
        {
            // "@" schedules are kept whole. Six fields lose the first two, for example "0 30 2 * *
            // *" becomes "2 * * *", while five fields pass through only with spacing normalized.
            schedule = schedule.Trim();
            if (schedule.StartsWith("@", StringComparison.CurrentCulture))
            {
                return schedule;
            }

            // An empty separator array splits on any whitespace.
            var separatedByWhitespaces = schedule.Split(new char[0], StringSplitOptions.RemoveEmptyEntries);
            if (separatedByWhitespaces.Length == 6)
            {
                separatedByWhitespaces = separatedByWhitespaces.Skip(2).ToArray();
            }

            return string.Join(" ", separatedByWhitespaces);
        }

        /// <summary>
        /// Constructs the task from the automated task settings
        /// </summary>
        /// <param name="settings">Settings model holding the execution times</param>
        /// <param name="task">Automated task from settings</param>
        /// <param name="localizationHelper">Helper used to localize the task texts</param>
        public Task(AutomatedTasksSettingsModel settings, AutomatedTask task, LocalizationHelper localizationHelper)
        {
            if (settings == null)
            {
                throw new ArgumentNullException(nameof(settings));
            }

            if (task == null)
            {
                throw new ArgumentNullException(nameof(task));
            }

            this.LocalizationHelper = localizationHelper;

            // Return the localized type name
            this.taskName = task.Task.Name;
            // Throws when the helper is null, so a Task always needs a localization helper.
            this.Type = this.getLocalizedType(task.Task.Name, localizationHelper);
            // A null Params list from settings throws here.
            this.Parameters.AddRange(task.Task.Params);

            // Copy properties
            this.Description = task.Description;
            this.Schedule = this.RemoveMinutesAndSeconds(task.Schedule);
            this.StartWhenAvailable = task.StartWhenAvailable;
            this.RemoveAfterExecution = task.RemoveAfterExecution;
            this.NextScheduledTime = settings.GetNextScheduledTime(task);
            this.LastRun = settings.GetLastRun(task);

            // Always provide a fixed number of parameter slots
            var numberOfParameters = 3;
            for (var index = 0; index < numberOfParameters; index++)
            {
                // Move all parameters from simple array type (command line syntax) independenly to TaskParameter structure
                if (index < this.Parameters.Count)
                {
                    this.TaskParameters.Add(new TaskParameter(this.taskName, index, this.Parameters[index], localizationHelper));
                }
                else
                {
                    this.TaskParameters.Add(new TaskParameter());
                }
            }
        }

        public long LastRun { get; set; }
        public long NextScheduledTime { get; set; }
        public bool RemoveAfterExecution { get; set; }

        /// <summary>
        /// Localize the next execution time value
        /// </summary>
        public string NextScheduledTimeLocalized
        {
            get
            {
                var converter = new UnixTimestampToFullDateTimeConverter();
                // Converted from the Unix timestamp each time this property is read.
                var nextScheduledValue = (string)converter.Convert(this.NextScheduledTime, null, null, CultureInfo.CurrentCulture);

                string nextExecutionFormat;
                if (this.StartWhenAvailable)
                {
                    nextExecutionFormat = "AutomatedTasksView.Tasks.TaskNextScheduledTimeAfter";
                }
                else
                {
                    nextExecutionFormat = "AutomatedTasksView.Tasks.TaskNextScheduledTimeOr2MinutesAfter";
                }
                // An empty format means a missing resource, and the bare date is shown.
                var formatString = this.LocalizationHelper.GetLocalization(nextExecutionFormat, string.Empty);
                if (formatString.Length == 0)
                {
                    return nextScheduledValue;
                }
                return string.Format(CultureInfo.CurrentCulture, formatString, nextScheduledValue);
            }
        }

        public bool IsDescriptionEmpty
        {
            get { return string.IsNullOrEmpty(this.Description); }
        }

        /// <summary>
        /// Returns true if this task has special @reboot or @away etc schedule
        /// </summary>
        public bool IsSpecialTask
        {
            get
            {
                // Only these exact keywords count; other "@" schedules are treated as normal and
                // use the timestamp flags.
                var schedule = Schedule.Trim().ToLower(CultureInfo.CurrentCulture);
                if (schedule.Length <= 1 || schedule[0] != '@')
                {
                    return false;
                }

                return schedule == "@once" || schedule == "@reboot" || schedule == "@on_software_changed" || schedule.StartsWith("@away ") || schedule == "@lock";
            }
        }

        /// <summary>
        /// Returns true if not special task and next scheduled time is known in advance
        /// </summary>
        public bool IsNextScheduledTimestampAvailable
        {
            // Together with the next flag, this leaves special tasks with neither flag set, so the
            // view can show a third state.
            get { return NextScheduledTime > 0 && !IsSpecialTask; }
        }

        /// <summary>
        /// Returns true if not special task and next scheduled time is not known in advance
        /// </summary>
        public bool IsNextScheduledTimestampNotAvailable
        {
            get { return NextScheduledTime == 0 && !IsSpecialTask; }
        }

        /// <summary>
        /// Returns special task type
        /// </summary>
        public string NextScheduledTimeForSpecialTaskType
        {
            get
            {
                var trimmedSchedule = Schedule.Trim().ToLower(CultureInfo.CurrentCulture);
                if (trimmedSchedule.Length <= 1 || trimmedSchedule[0] != '@')
                {
                    return trimmedSchedule;
                }
                trimmedSchedule = trimmedSchedule.Substring(1);
                // For example "@away 10" gives the key suffix "away", so the argument is dropped.
                var words = trimmedSchedule.Split(new char[0]);
                if (words.Length != 0)
                {
                    trimmedSchedule = words[0];
                }
                var resourceKey = "AutomatedTasksView.SpecialTasks.NextScheduledTime." + trimmedSchedule;
                return this.LocalizationHelper.GetLocalization(resourceKey, "►" + trimmedSchedule);
            }
        }

        public bool IsRemoveAfterExecution
        {
            get { return this.RemoveAfterExecution; }
        }

        protected string getLocalizedType(string taskName, LocalizationHelper localizationHelper)
        {
            if (localizationHelper == null)
            {
                throw new ArgumentNullException(nameof(localizationHelper));
            }

            var resourceKey = "AutomatedTasksView.Tasks." + taskName;
            return localizationHelper.GetLocalization(resourceKey, "►" + taskName);
        }

        protected LocalizationHelper LocalizationHelper { get; set; }
    }
}

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using JalviBex.Api;
using JalviBex.Api.Stub;
using JalviBex.Settings.UI.ViewModel;
using Newtonsoft.Json;
using Xunit;

namespace JalviBex.Tests.SettingsHost
{
    /// <summary>
    /// 006: the scheduled task list from settings and the meaning of task parameters.
    /// </summary>
    public class AutomatedTasksTests
    {
        /// <summary>
        /// The enabled switch and both task lists are stored, so each test can set one list, the
        /// other list, or both.
        /// </summary>
        private const string Enabled = "windows.advanced_scheduler.enabled";
        private const string Tasks = "windows.advanced_scheduler.tasks";
        private const string LocalTasks = "windows.advanced_scheduler.local_tasks";

        /// <summary>
        /// xUnit builds a new instance for every test, so each test starts from an empty stub.
        /// </summary>
        private readonly SettingsProviderStub _stub = new SettingsProviderStub();

        [Fact]
        public void TaskReadsFromSettingsJson()
        {
            var task = JsonConvert.DeserializeObject<AutomatedTask>(
                "{\"id\":\"t1\",\"active\":true,\"task\":{\"name\":\"n\",\"params\":[\"a\",\"b\"]}," +
                "\"schedule\":\"0 3 * * *\",\"start_when_available\":true,\"remove_after_execution\":true}");

            Assert.Equal("t1", task.Id);
            Assert.True(task.Active);
            Assert.Equal(new[] { "a", "b" }, task.Task.Params);
            Assert.True(task.StartWhenAvailable);
            Assert.True(task.RemoveAfterExecution);
            // ToString is the task name followed by the schedule in square brackets.
            Assert.Equal("n [0 3 * * *]", task.ToString());
        }

        [Fact]
        public void ParameterTypeNamesComeFromTheirAttribute()
        {
            Assert.Equal("Delay", EnumValue.GetAttributeValueFromEnum(TaskParameterType.Duration));
            // A value with no attribute throws rather than giving a default name.
            Assert.ThrowsAny<Exception>(() => EnumValue.GetAttributeValueFromEnum((TaskParameterType)42));
        }

        /// <summary>
        /// The type depends on the task name and the position together: shutdown has nothing at
        /// index 2, the folder scan is visible only at index 0, and a message of only spaces is
        /// hidden.
        /// </summary>
        [Theory]
        [InlineData("power_management_shutdown", 0, "bye", TaskParameterType.Message, true)]
        [InlineData("power_management_shutdown", 1, "60", TaskParameterType.Duration, true)]
        [InlineData("power_management_shutdown", 2, "x", TaskParameterType.Unknown, false)]
        [InlineData("scheduled_scan_for_malware_folder", 0, "C:\\x", TaskParameterType.Folder, true)]
        [InlineData("scheduled_scan_for_malware_folder", 1, "C:\\x", TaskParameterType.Folder, false)]
        [InlineData("power_management_restart", 0, "   ", TaskParameterType.Message, false)]
        public void ParameterTypeAndVisibilityFollowTaskAndPosition(string taskName, int index, string value, TaskParameterType type, bool visible)
        {
            var parameter = new TaskParameter(taskName, index, value, null);

            Assert.Equal(type, parameter.ParameterType);
            Assert.Equal(visible, parameter.IsVisible);
        }

        [Fact]
        public void FolderParametersAreExpandedAndChecked()
        {
            // Environment variables are process-wide, so this one is cleared again at the end of
            // the test.
            Environment.SetEnvironmentVariable("JB_TASK_DIR", Path.GetTempPath());
            // Folder values expand %NAME% references before the check.
            var expanded = new TaskParameter("scheduled_scan_for_malware_folder", 0, "%JB_TASK_DIR%", null);
            Assert.Equal(Path.GetTempPath(), expanded.Value);
            Assert.True(expanded.IsValid);

            // A fresh GUID folder name under the temp path does not exist, so the check fails.
            var missing = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            Assert.False(new TaskParameter("scheduled_scan_for_malware_folder", 0, missing, null).IsValid);
            // A trailing asterisk passes although the folder is missing.
            Assert.True(new TaskParameter("scheduled_scan_for_malware_folder", 0, missing + "*", null).IsValid);

            // A default-constructed parameter is neither valid nor visible.
            var empty = new TaskParameter();
            Assert.False(empty.IsValid);
            Assert.False(empty.IsVisible);
            Environment.SetEnvironmentVariable("JB_TASK_DIR", null);
        }

        [Fact]
        public void DisabledSchedulerShowsNoTasks()
        {
            // With the scheduler off, even an active task is not listed.
            _stub.SetBool(Enabled, false);
            _stub.SetJson(Tasks, "[{\"id\":\"a\",\"active\":true,\"task\":{\"name\":\"n\",\"params\":[]}}]");
            var model = new AutomatedTasksSettingsModel(new SettingsApi(_stub), null);

            Assert.Empty(model.Tasks);
            Assert.True(model.NoTasks);
        }

        [Fact]
        public void InactiveTasksAreNotListed()
        {
            _stub.SetBool(Enabled, true);
            _stub.SetJson(Tasks, "[{\"id\":\"a\",\"active\":false,\"task\":{\"name\":\"n\",\"params\":[]}}]");
            _stub.SetJson(LocalTasks, "[{\"id\":\"b\",\"active\":false,\"task\":{\"name\":\"n\",\"params\":[]}}]");
            var model = new AutomatedTasksSettingsModel(new SettingsApi(_stub), null);

            Assert.Empty(model.Tasks);
            Assert.True(model.NoTasks);
        }

        [Fact]
        public void RunTimesAreReadPerTask()
        {
            // Run times are stored under per-task keys ending in the task id. An id with no stored
            // time reads as 0.
            _stub.SetInt64("local.windows.advanced_scheduler.tasks.last_execution_time.a", 100L);
            _stub.SetInt64("local.windows.advanced_scheduler.tasks.next_execution_time.a", 200L);
            var model = new AutomatedTasksSettingsModel(new SettingsApi(_stub), null);

            Assert.Equal(100L, model.GetLastRun(new AutomatedTask { Id = "a" }));
            Assert.Equal(200L, model.GetNextScheduledTime(new AutomatedTask { Id = "a" }));
            Assert.Equal(0L, model.GetNextScheduledTime(new AutomatedTask { Id = "b" }));
        }

        /// <summary>
        /// Records posted callbacks instead of running them, so the test decides when they run.
        /// Post is called from the store thread, so the list is locked.
        /// </summary>
        private class QueueContext : SynchronizationContext
        {
            public readonly List<Action> Posted = new List<Action>();
            public override void Post(SendOrPostCallback callback, object state) { lock (Posted) Posted.Add(() => callback(state)); }
        }

        [Fact]
        public void StoreCallbackFromAnotherThreadRunsOnTheCreatingContext()
        {
            // The page rebuilds its bound task list in the callback, which WPF allows only on the UI thread.
            var context = new QueueContext();
            // The model captures the current context when it is built. Restoring the previous
            // context right away shows the capture does not happen when the callback fires.
            var previous = SynchronizationContext.Current;
            SynchronizationContext.SetSynchronizationContext(context);
            var model = new AutomatedTasksSettingsModel(new SettingsApi(_stub), null);
            SynchronizationContext.SetSynchronizationContext(previous);
            var raised = new List<string>();
            model.PropertyChanged += (sender, args) => raised.Add(args.PropertyName);

            var storeThread = new Thread(() => _stub.InvokeSubscriptionHandlers(Enabled));
            storeThread.Start();
            storeThread.Join();
            // On the store thread the handler is only posted, so no property event has been raised
            // yet.
            Assert.Empty(raised);
            // One store notification leads to exactly one post.
            context.Posted.Single()();
            Assert.Contains("NoTasks", raised);
        }

        [Fact]
        public void EnablingRaisesNoTasksAndDisposeUnsubscribes()
        {
            var model = new AutomatedTasksSettingsModel(new SettingsApi(_stub), null);
            var raised = new List<string>();
            model.PropertyChanged += (sender, args) => raised.Add(args.PropertyName);

            _stub.SetBool(Enabled, true);
            // The write is followed by an explicit notification of subscribers.
            _stub.InvokeSubscriptionHandlers(Enabled);
            Assert.Contains("NoTasks", raised);

            // Dispose has to drop the subscriptions on all four names, including the protection
            // status.
            model.Dispose();
            foreach (var name in new[] { Enabled, Tasks, LocalTasks, "status.windows.av.computer_security_protection_status" })
            {
                Assert.Empty(_stub.GetSubscriptionHandlers(name));
            }
        }
    }
}

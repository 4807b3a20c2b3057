/*
 * Public scheduler facade that creates one native handle per instance from the current namespace
 * and passes it on every call to AdvancedSchedulerDll. Each result goes through CheckSuccess,
 * which turns hard failures into AdvancedSchedulerException. Dispose deletes the handle before
 * releasing the library.
 */
using JalviBex.Api.AdvancedScheduler;
using System;

namespace JalviBex.Api
{
    public sealed class AdvancedSchedulerApi : IDisposable
    {
        private AdvancedSchedulerDll _dll;
        private IntPtr _apiHandle;

        /// <summary>
        /// Throws for AccessDenied, ServerUnreachable, Failed and InvalidParameter. UnknownTask
        /// throws only when throwUnknownTask is set; otherwise it is returned unchanged, and so are
        /// Success and Updated.
        /// </summary>
        private static AdvancedSchedulerErrorCode CheckSuccess(AdvancedSchedulerErrorCode errorCode, bool throwUnknownTask = false)
        {
            if (errorCode == AdvancedSchedulerErrorCode.AccessDenied ||
                errorCode == AdvancedSchedulerErrorCode.ServerUnreachable ||
                errorCode == AdvancedSchedulerErrorCode.Failed ||
                errorCode == AdvancedSchedulerErrorCode.InvalidParameter)
            {
                throw new AdvancedSchedulerException(errorCode);
            }
            if (errorCode == AdvancedSchedulerErrorCode.UnknownTask && throwUnknownTask)
            {
                throw new AdvancedSchedulerException(errorCode);
            }

            return errorCode;
        }

        public AdvancedSchedulerApi()
        {
            _dll = new AdvancedSchedulerDll();
            _apiHandle = _dll.Create(OneClient.Resolvers.CurrentNamespace);
            if (_apiHandle == IntPtr.Zero)
            {
                throw new Exception("Failed to create instance of Advanced Scheduler API");
            }
        }

        public bool AddOrUpdateLocalTask(TaskDefinition taskDefinition)
        {
            if (taskDefinition == null)
            {
                throw new ArgumentNullException(nameof(taskDefinition));
            }
            // Returns true only for Success, so an Updated result gives false without throwing.
            return CheckSuccess(_dll.AddOrUpdateLocalTask(_apiHandle, taskDefinition)) == AdvancedSchedulerErrorCode.Success;
        }


        public bool DeleteLocalTask(string taskId)
        {
            if (taskId == null)
            {
                throw new ArgumentNullException(nameof(taskId));
            }
            // A missing task yields UnknownTask here, so this returns false instead of throwing.
            return CheckSuccess(_dll.DeleteLocalTask(_apiHandle, taskId)) == AdvancedSchedulerErrorCode.Success;
        }

        public DateTime GetLocalTaskNextExecutionTime(string taskId)
        {
            if (taskId == null)
            {
                throw new ArgumentNullException(nameof(taskId));
            }
            // UnknownTask throws here, because otherwise the unfilled time would be converted and
            // returned.
            CheckSuccess(_dll.GetLocalTaskNextExecutionTime(_apiHandle, taskId, out long time), true);
            // The value is taken as Unix seconds and converted to local time, so 0 maps to the
            // Unix epoch shifted to the local zone.
            return DateTimeOffset.FromUnixTimeSeconds(time).LocalDateTime;
        }

        public DateTime GetLocalTaskLastExecutionTime(string taskId)
        {
            if (taskId == null)
            {
                throw new ArgumentNullException(nameof(taskId));
            }
            CheckSuccess(_dll.GetLocalTaskLastExecutionTime(_apiHandle, taskId, out long time), true);
            return DateTimeOffset.FromUnixTimeSeconds(time).LocalDateTime;
        }

        public void Dispose()
        {
            if(_dll == null)
            {
                return;
            }
            if (_apiHandle != IntPtr.Zero)
            {
                // The handle is deleted while the library is still loaded, since Delete is a
                // function inside it.
                _dll.Delete(_apiHandle);
                _apiHandle = IntPtr.Zero;
            }
            _dll.Dispose();
            // Clearing the field makes a second Dispose return at the first check.
            _dll = null;
        }
    }
}

/*
 * Lets a caller start a task without awaiting it, sending any exception the task throws to an
 * optional handler; with no handler the exception is dropped.
 */
using System;
using System.Threading.Tasks;

namespace JalviBex.Utils
{
    public static class TaskUtilities
    {
        public static async void FireAndForgetSafeAsync(this Task task, HandleException errorHandler = null)
        {
            if (task == null)
            {
                throw new ArgumentNullException(nameof(task));
            }

            try
            {
                // Resuming on the captured context means the handler runs on the calling thread's
                // context, such as the UI thread.
                await task.ConfigureAwait(true);
            }
            catch (Exception ex)
            {
                errorHandler?.Invoke(ex);
            }
        }
    }
}

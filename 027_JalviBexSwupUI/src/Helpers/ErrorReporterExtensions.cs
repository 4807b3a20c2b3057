/*
 * Runs an action and reports any exception it throws to an IErrorReporter, swallowing it unless
 * rethrow is set.
 */
using System;
using JalviBex.Api;

namespace JalviBex.SwupUI.Helpers
{
    internal static class ErrorReporterExtensions
    {
        public static void WithErrorHandling(
            this IErrorReporter errorReporter, Action action, string messageOnError = null, bool rethrow = false)
        {
            try
            {
                action.Invoke();
            }
            catch (SettingStorageUnreachableException e)
            {
                // Settings-storage failures always get a fixed resource message; messageOnError is
                // ignored for this exception type.
                errorReporter.ReportError(ResourcesHelper.LoadString("SwupUI.ErrorMessage_SettingsServiceUnavailable"), e);
                if (rethrow)
                {
                    throw;
                }
            }
            catch (Exception e)
            {
                // Without a caller message, the exception's own Message is reported.
                if (messageOnError == null)
                {
                    messageOnError = e.Message;
                }
                errorReporter.ReportError(messageOnError, e);
                if (rethrow)
                {
                    // A bare throw keeps the original stack trace.
                    throw;
                }
            }
        }
    }
}

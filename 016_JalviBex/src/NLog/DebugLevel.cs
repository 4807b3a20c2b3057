/*
 * Defines three named NLog layout renderers that the default layout uses. fs-level writes a
 * two-character level code. fs-processid and fs-threadid write the process id and managed thread
 * id in lowercase hex, padded to at least four digits.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Text;
using global::NLog;
using global::NLog.LayoutRenderers;

namespace JalviBex.NLog
{
    [LayoutRendererAttribute("fs-level")]
    public class DebugLevel : LayoutRenderer
    {
        protected override void Append(StringBuilder builder, LogEventInfo logEvent)
        {
            // A level missing from the map prints " ?". Fatal and Error are marked "*" and Warn is
            // marked "." so problems stand out in the column.
            builder?.Append(_logLevelMap.ContainsKey(logEvent?.Level) ? _logLevelMap[logEvent.Level] : " ?");
        }

        private static readonly Dictionary<LogLevel, string> _logLevelMap = new Dictionary<LogLevel, string>
        {
            { LogLevel.Fatal, "*F" },
            { LogLevel.Error, "*E" },
            { LogLevel.Warn, ".W" },
            { LogLevel.Info, " I" },
            { LogLevel.Debug, " D" },
            { LogLevel.Trace, " T" }
        };
    }

    [LayoutRendererAttribute("fs-processid")]
    public class ProcessId : LayoutRenderer
    {
        protected override void Append(StringBuilder builder, LogEventInfo logEvent)
        {
            // Formatted as hex with at least four digits, e.g. process 300 prints "012c".
            builder?.Append($"{Process.GetCurrentProcess().Id:x4}");
        }
    }

    [LayoutRendererAttribute("fs-threadid")]
    public class ThreadId : LayoutRenderer
    {
        protected override void Append(StringBuilder builder, LogEventInfo logEvent)
        {
            // Uses the managed thread id, not the OS thread id, formatted the same way as the
            // process id.
            builder?.Append(string.Format(CultureInfo.InvariantCulture, "{0:x4}", Environment.CurrentManagedThreadId));
        }
    }
}

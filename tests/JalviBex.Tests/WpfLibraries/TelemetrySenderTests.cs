using System;
using System.Diagnostics;
using System.IO;
using JalviBex.Wpf.Behaviors;
using Xunit;

namespace JalviBex.Tests.WpfLibraries
{
    /// <summary>
    /// Serial because Trace.Listeners is process-wide and the pipeline log is shared.
    /// </summary>
    [Collection("Serial")]
    public class TelemetrySenderTests
    {
        private static string CaptureTrace(System.Action send)
        {
            var writer = new StringWriter();
            var listener = new TextWriterTraceListener(writer);
            // The listener is removed in finally, so a throwing send does not leave it attached to
            // the global trace.
            Trace.Listeners.Add(listener);
            try
            {
                send();
                // Flush before reading, or buffered output may be missing from the writer.
                listener.Flush();
                return writer.ToString();
            }
            finally
            {
                Trace.Listeners.Remove(listener);
            }
        }

        [Fact]
        public void DebugSender_WritesClickAndViewEventsToTrace()
        {
            var sender = new DebugTelemetrySender();

            var click = CaptureTrace(() => sender.SendClickEvent("v", "e", "ctx", true));
            var view = CaptureTrace(() => sender.SendViewEvent("v", null, false));

            // A string context is written quoted, and a null context is written as null.
            Assert.Contains("Telemetry => Click - ViewId: v, ElementId: e, Context: \"ctx\", IgnoreConsent: True", click);
            Assert.Contains("Telemetry => View - ViewId: v, Context: null, IgnoreConsent: False", view);
        }

        [Fact]
        public void AllCmd_CoversEveryEvent()
        {
            // 0x3F minus MouseEvents 0x0C and KeyEvents 0x30 leaves 0x03 for Activated and
            // Clicked.
            Assert.Equal(0x3F, (int)TelemetryEvent.AllCMD);
            Assert.Equal(TelemetryEvent.Activated | TelemetryEvent.Clicked | TelemetryEvent.MouseEvents | TelemetryEvent.KeyEvents,
                TelemetryEvent.AllCMD);
            Assert.Equal(0x0C, (int)TelemetryEvent.MouseEvents);
            Assert.Equal(0x30, (int)TelemetryEvent.KeyEvents);
        }
    }

    /// <summary>
    /// DataPipelineTelemetrySender through DatapipelineApi and the native stand-in, in its own data folder.
    /// </summary>
    [Collection("Serial")]
    public class DataPipelineTelemetrySenderTests : StubDataTests
    {
        private string[] Lines()
        {
            var path = Path.Combine(_root, "telemetry.log");
            // A missing log means nothing has been sent yet.
            return File.Exists(path) ? File.ReadAllLines(path) : new string[0];
        }

        [Fact]
        public void Events_ReachThePipeline_UntilDisposed()
        {
            var sender = new DataPipelineTelemetrySender();

            sender.SendViewEvent("about_view", new { a = 1 }, true);
            sender.SendClickEvent("about_view", "close", "plain", false);

            var lines = Lines();
            Assert.Equal(2, lines.Length);
            // Fields are tab-separated, and the context is serialized as JSON. An empty field
            // comes before IgnoreConsent, which is written as 1 or 0.
            Assert.Equal("JbTelemetry_UserInteractionView\tabout_view\t{\"a\":1}\t\t1", lines[0]);
            Assert.Equal("JbTelemetry_UserInteractionClick\tabout_view\tclose\tplain\t\t0", lines[1]);

            // After Dispose, sends are dropped, so the line count stays at 2.
            sender.Dispose();
            sender.SendViewEvent("about_view", null, false);
            Assert.Equal(2, Lines().Length);
        }
    }
}

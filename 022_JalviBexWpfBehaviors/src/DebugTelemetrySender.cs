/*
 * Writes each click or view event as one line to the trace listeners instead of sending it
 * anywhere, with the context serialized to JSON, so a null context appears as null.
 */
using System.Diagnostics;
using Newtonsoft.Json;

namespace JalviBex.Wpf.Behaviors
{
    internal class DebugTelemetrySender : IUserInterfaceTelemetrySender
    {
        public void SendClickEvent(string viewId, string elementId, object context, bool ignoreConsent)
        {
            Trace.WriteLine(
                $"Telemetry => Click - ViewId: {viewId}, ElementId: {elementId}, Context: {JsonConvert.SerializeObject(context)}, IgnoreConsent: {ignoreConsent}");
        }

        public void SendViewEvent(string viewId, object context, bool ignoreConsent)
        {
            Trace.WriteLine(
                $"Telemetry => View - ViewId: {viewId}, Context: {JsonConvert.SerializeObject(context)}, IgnoreConsent: {ignoreConsent}");
        }
    }
}

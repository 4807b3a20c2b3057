/*
 * Forwards UI click and view events to a DatapipelineApi instance created with the object, turning
 * the context into a string first and logging any non-success result code instead of throwing.
 * After Dispose the API reference is null, so both send methods return without doing anything.
 */
using System;
using JalviBex.Api;
using NLog;
using Newtonsoft.Json;

namespace JalviBex.Wpf.Behaviors
{
    internal sealed class DataPipelineTelemetrySender : IUserInterfaceTelemetrySender, IDisposable
    {
        private static readonly Logger _logger = LogManager.GetCurrentClassLogger();
        private DatapipelineApi _dpApi = new DatapipelineApi();

        public void Dispose()
        {
            // Clearing the reference after disposing makes a second Dispose call do nothing and
            // lets the send methods detect the disposed state.
            if (_dpApi != null)
            {
                _dpApi.Dispose();
                _dpApi = null;
            }
        }

        /// <summary>
        /// Sends event to datapipeline.
        /// </summary>
        public void SendClickEvent(string viewId, string elementId, object context, bool ignoreConsent)
        {
            if (_dpApi == null)
            {
                return;
            }

            // The consent flag becomes the API's IGNORE_CONSENT value when set and zero otherwise.
            DatapipelineErrorCode result = _dpApi.UserInteractionClick(viewId, elementId,
                PrepareContext(context), null, ignoreConsent ? _dpApi.IGNORE_CONSENT : 0u);
            if (result != DatapipelineErrorCode.SUCCESSFUL)
            {
                _logger.Error($"Failed to send UserInteractionClick, error = {result}");
            }
        }

        public void SendViewEvent(string viewId, object context, bool ignoreConsent)
        {
            if (_dpApi == null)
            {
                return;
            }

            DatapipelineErrorCode result = _dpApi.UserInteractionView(viewId, PrepareContext(context), null,
                ignoreConsent ? _dpApi.IGNORE_CONSENT : 0u);
            if (result != DatapipelineErrorCode.SUCCESSFUL)
            {
                _logger.Error($"Failed to send UserInteractionView, error = {result}");
            }
        }

        private static string PrepareContext(object context)
        {
            if (context == null)
            {
                return null;
            }

            // A string context is sent as is, so it is not wrapped in JSON quotes. Any other
            // object is serialized to JSON; for example, new { Index = 2 } becomes {"Index":2}.
            return context as string ?? JsonConvert.SerializeObject(context);
        }
    }
}

using System;
using Newtonsoft.Json;
using NLog;

namespace JalviBex.Api
{
    /// <summary>
    /// Sends user-interaction, application-action and telemetry events through the telemetry
    /// library. Creating it never throws: when the library cannot be loaded, the failure is logged
    /// once and every send returns Unknown.
    /// </summary>
    public sealed class DatapipelineApi : IDisposable
    {
        private static readonly Logger _logger = LogManager.GetCurrentClassLogger();
        private DatapipelineDll _dll;

        public DatapipelineApi()
        {
            try
            {
                _dll = new DatapipelineDll();
            }
            catch (Exception e)
            {
                _logger.Error(e, "Failed to load the data pipeline library");
            }
        }

        /// <summary>
        /// Flag that sends an event even when the user gave no consent to data collection.
        /// </summary>
        public uint IGNORE_CONSENT => 1;

        public DatapipelineErrorCode UserInteractionClick(string viewId, string elementId, string context = null, DatapipelineErrorData error = null, uint flags = 0)
        {
            return _dll == null ? DatapipelineErrorCode.Unknown
                : (DatapipelineErrorCode) _dll.UserInteractionClick(viewId, elementId, context, ToJson(error), flags);
        }

        public DatapipelineErrorCode UserInteractionView(string viewId, string context, DatapipelineErrorData error, uint flags)
        {
            return _dll == null ? DatapipelineErrorCode.Unknown
                : (DatapipelineErrorCode) _dll.UserInteractionView(viewId, context, ToJson(error), flags);
        }

        public DatapipelineErrorCode ApplicationAction(string actionId, string context = null, DatapipelineErrorData error = null, uint flags = 0)
        {
            return _dll == null ? DatapipelineErrorCode.Unknown
                : (DatapipelineErrorCode) _dll.ApplicationAction(actionId, context, ToJson(error), flags);
        }

        public DatapipelineErrorCode Telemetry(string type, string schema, string json)
        {
            return _dll == null ? DatapipelineErrorCode.Unknown
                : (DatapipelineErrorCode) _dll.Telemetry(type, schema, json);
        }

        public void Dispose()
        {
            _dll?.Dispose();
            _dll = null;
        }

        private static string ToJson(DatapipelineErrorData error)
        {
            return error == null ? null : JsonConvert.SerializeObject(error);
        }
    }
}

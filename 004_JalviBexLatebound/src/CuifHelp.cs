/*
 * Opens help through a short-lived CuifApi peer in the same session: a null or empty topic fires
 * the main-page trigger, and any other topic is set, quoted, as the launch-pad value; exceptions
 * are logged, not rethrown.
 */
using JalviBex.Api;
using NLog;
using System;

namespace JalviBex.Latebound
{
    static class CuifHelp
    {
        private static readonly string HelpMainTrigger = @"@Help:showHome";
        private static readonly string HelpTopicTrigger = @"@Help:showLaunchPad";

        private static Logger _logger = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// For example, topic intro becomes "intro" with the quote characters included.
        /// </summary>
        static string GetTopicAsQuoted(string topic)
        {
            return "\"" + topic + "\"";
        }
        public static void TriggerHelp(string topic)
        {
            _logger.Info("Triggering help");
            try
            {
                // The peer is disposed when the block ends, after its single trigger or set call.
                using (CuifApi localCuif = CuifApi.CreateAnonymousDataPeer(CuifApi.CuifApi_SameSession))
                {
                    if (string.IsNullOrEmpty(topic))
                    {
                        _logger.Info("Showing help main page");
                        localCuif.Trigger(HelpMainTrigger);
                    }
                    else
                    {
                        _logger.Info("Showing help with topic $" + topic);
                        localCuif.SetValue(HelpTopicTrigger, GetTopicAsQuoted(topic));
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "Failed to open CUIF help");
            }
        }
    }
}

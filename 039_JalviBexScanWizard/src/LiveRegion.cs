/*
 * Tells assistive technology that an element's content changed by raising the UI Automation
 * LiveRegionChanged event on the element's automation peer. Nothing is raised when no client
 * listens. A null element throws, and an element without a peer only logs a warning.
 */
using System;
using System.Windows.Automation.Peers;
using System.Windows;
using NLog;

namespace JalviBex.ScanWizard
{
    public static class LiveRegion
    {
        private static readonly Logger _logger = LogManager.GetCurrentClassLogger();

        public static void NotifyChange(UIElement element)
        {
            if (element == null)
            {
                throw new ArgumentNullException(nameof(element));
            }

            if (AutomationPeer.ListenerExists(AutomationEvents.LiveRegionChanged))
            {
                AutomationPeer peer = UIElementAutomationPeer.FromElement(element);
                if (peer != null)
                {
                    peer.RaiseAutomationEvent(AutomationEvents.LiveRegionChanged);
                    return;
                }

                _logger.Warn($"Failed to get automation peer for {element.GetType()}");
            }
        }
    }
}

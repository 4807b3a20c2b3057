/*
 * Reports one on-demand scan as a single security event. A START type creates the event and keeps
 * its id. A later type updates that same event with its own type, importance and optional report
 * link, then forgets the id. Failures of the event calls are logged, not thrown.
 */
using System;
using System.IO;
using JalviBex.Api;

namespace JalviBex.ScanWizard {
    public class ScanEvent : IScanEvent {
        public static readonly String START = "compsec.on_demand_scan.started";
        public static readonly String END_INFECTIONS = "compsec.on_demand_scan.ended_infections";
        public static readonly String END_CLEANING_ISSUES = "compsec.on_demand_scan.cleaning_issues";
        public static readonly String END_CLEAN = "compsec.on_demand_scan.ended_clean";
        public static readonly String END_CANCELLED = "compsec.on_demand_scan.cancelled";
        public static readonly String END_SKIPPED_CLEANING = "compsec.on_demand_scan.skipped_clean";
        public static readonly String COULD_NOT_START = "compsec.on_demand_scan.could_not_start";

        private static readonly NLog.Logger _logger = NLog.LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Stays -1 while no START event is open and is reset to -1 after every update.
        /// </summary>
        private Int64 _eventId = -1;

        public ScanEvent() { }

        public void Create(string eventType, Uri reportUrl = null) {
            // A null or empty type does nothing.
            if (!String.IsNullOrEmpty(eventType)) {
                FsEvent ev = CreateFsEvent(eventType, GetImportanceFromType(eventType), EventCategory.Security);

                if (reportUrl != null) {
                    try {
                        String uri = reportUrl.ToString();
                        // Attaches the report URL as a link action on the event.
                        var action = new EventAction(EventActionType.Link, EventActionFlags.None, uri, String.Empty);

                        ev.Action = action;
                    }
                    catch (UriFormatException e) {
                        _logger.Error("Event report filename not a valid URI: " + e.Message);
                    }
                }

                try {
                    // Only START creates an event. Every other type, COULD_NOT_START included,
                    // updates the stored id, which is still -1 if no START succeeded before it.
                    if (eventType == START) {
                        _eventId = ev.Create();
                    }
                    else {
                        ev.Update(_eventId);
                        _eventId = -1;
                    }
                }
                catch (EventException ex) {
                    _logger.Warn("Event operation failed: " + ex.Message);
                }
            }
        }

        /// <summary>
        /// Virtual, so a derived class can return a different FsEvent.
        /// </summary>
        protected virtual FsEvent CreateFsEvent(String eventType, EventImportance importance, EventCategory category) {
            return new FsEvent(eventType, importance, category);
        }

        /// <summary>
        /// A clean result is marked OK. Infections and cleaning problems are Warning. START,
        /// cancel, could-not-start and unknown types are Info.
        /// </summary>
        private static EventImportance GetImportanceFromType(String eventType) {
            if (eventType == END_CLEAN) {
                return EventImportance.OK;
            }
            else if (eventType == END_INFECTIONS || eventType == END_SKIPPED_CLEANING || eventType == END_CLEANING_ISSUES) {
                return EventImportance.Warning;
            }

            return EventImportance.Info;
        }
    }
}

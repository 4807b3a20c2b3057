/*
 * Declares a single operation for creating a scan event from an event-type string and an optional
 * report URL.
 */
using System;

namespace JalviBex.ScanWizard
{
    public interface IScanEvent
    {
        void Create(string eventType, Uri reportUrl = null);
    }
}

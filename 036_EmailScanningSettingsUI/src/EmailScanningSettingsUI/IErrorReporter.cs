/*
 * Receives error messages as plain strings for reporting.
 */
using System;

namespace EmailScanningSettingsUI
{
    public interface IErrorReporter
    {
        void ReportError(String message);
    }
}

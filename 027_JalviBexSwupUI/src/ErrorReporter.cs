/*
 * Reports errors by writing them to this class's NLog logger at Error level, attaching the
 * exception when one is given.
 */
using NLog;
using System;
using System.Windows;

namespace JalviBex.SwupUI
{
    public class ErrorReporter : IErrorReporter
    {
        private readonly Window _owner;

        private readonly Logger _logger = LogManager.GetCurrentClassLogger();

        public ErrorReporter(Window owner)
        {
            _owner = owner;
        }

        /// <summary>
        /// The exception is optional, and without one only the message is logged.
        /// </summary>
        public void ReportError(string message, Exception exception = null)
        {
            WriteToLog(message, exception);
        }

        private void WriteToLog(string message, Exception exception)
        {
            if (exception != null)
            {
                _logger.Error(exception, message);
            }
            else
            {
                _logger.Error(message);
            }
        }
    }
}

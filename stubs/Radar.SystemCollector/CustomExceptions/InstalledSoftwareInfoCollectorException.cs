// Stand-in for the outside Radar.SystemCollector library (not part of the product): the members RadarTools calls.
using System;

namespace Radar.SystemCollector.CustomExceptions
{
    /// <summary>
    /// Collecting the installed software failed; the cause is the inner exception.
    /// </summary>
    public class InstalledSoftwareInfoCollectorException : Exception
    {
        public InstalledSoftwareInfoCollectorException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}

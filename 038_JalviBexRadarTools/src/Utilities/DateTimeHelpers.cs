/*
 * Extension that converts an int Unix timestamp in seconds to UTC and reports whether it is now or
 * later.
 */
using System;
using System.Runtime.CompilerServices;

namespace JalviBex.RadarTools.Utilities
{
    internal static class DateTimeHelpers
    {
        internal static bool IsFutureDateTime(this int epochInSeconds)
        {
            return GetDateTimeFromEpoch(epochInSeconds) >= DateTime.UtcNow;
        }

        private static DateTime GetDateTimeFromEpoch(int epochInSeconds)
        {
            return DateTimeOffset.FromUnixTimeSeconds(epochInSeconds).UtcDateTime;
        }
    }
}

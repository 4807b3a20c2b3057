/*
 * Computes a randomized exponential backoff delay. The base span doubles for each failed try after
 * the first, is capped by the maximum span, and then a uniformly random fraction of it is taken,
 * with non-zero results floored at one second.
 */
using System;

namespace JalviBex.Tools
{
    public static class Backoff
    {
        public static TimeSpan GetExponentialBackoffTimeout(uint failedTries, TimeSpan maximumSpan, TimeSpan baseSpan)
        {
            if (baseSpan < TimeSpan.Zero)
            {
                throw new ArgumentOutOfRangeException("baseSpan");
            }

            if (maximumSpan < TimeSpan.Zero)
            {
                throw new ArgumentOutOfRangeException("maximumSpan");
            }

            // Zero tries or a zero base or maximum means no wait at all.
            if (failedTries == 0 || TimeSpan.Zero == maximumSpan || TimeSpan.Zero == baseSpan)
            {
                return TimeSpan.Zero;
            }

            double baseTimeout = baseSpan.TotalSeconds;

            var factor = (uint)1;

            // Shifting more than 31 bits (shifting value rolls) should never happen
            var maxShift = (uint)Math.Min(failedTries - 1, 31);
            // Sets factor to 2^(failedTries-1), capped at 2^31; for example, 4 tries give a factor
            // of 8.
            for (uint bitShift = 0; bitShift < maxShift; bitShift++)
            {
                factor = factor << 1;
            }

            baseTimeout *= factor;

            double upperLimitInSeconds = Math.Min(maximumSpan.TotalSeconds, baseTimeout);
            // For example, a 2 s base, 3 tries and a 5 s maximum give 8 s, which is capped to 5 s;
            // a random value in [0, 5) is then raised to at least 1 s.
            double newTimeoutInSeconds = _random.NextDouble() * upperLimitInSeconds;

            // Waiting less than one second does not make sense.
            return TimeSpan.FromSeconds(Math.Max(1, newTimeoutInSeconds));
        }

        private static Random _random = new Random();
    }
}

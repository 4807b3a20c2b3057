/*
 * Converts the stored last-scan timestamp into a DateTimeOffset.
 */
using System;

namespace JalviBex.SwupUI
{
    class LastScanningTimeProvider : ILastScanningTimeProvider
    {
        private readonly ISwupMiscSettings _swupMiscSettings;

        public LastScanningTimeProvider(ISwupMiscSettings swupMiscSettings)
        {
            _swupMiscSettings = swupMiscSettings;
        }

        /// <summary>
        /// The setting holds Unix seconds, so a stored 0 yields the Unix epoch in UTC.
        /// </summary>
        public DateTimeOffset GetLastScanningTime() => DateTimeOffset.FromUnixTimeSeconds(_swupMiscSettings.LastScanningTime);

    }
}

/*
 * Keeps the last successfully sent endpoint data as a JSON file and decides whether a new
 * collection differs enough to send again. IsSendingRequired loads the cached copy once per
 * process, reading from the current directory or, failing that, an older directory. It then runs a
 * series of comparisons that stop at the first difference. SaveCache writes the sent JSON back and
 * deletes the older directory. It writes only if the current directory already exists.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using NLog;
using Newtonsoft.Json;
using Radar.SystemCollector.Windows.Rea.Implementation;

namespace JalviBex.RadarTools.Utilities
{
    internal sealed class DataCacheUtility
    {
        private const string CacheFile = "RadarEndpointData.json";

        /// <summary>
        /// The current location is under the common application data folder. The obsolete location
        /// is still read from when no current file exists, and is deleted on save.
        /// </summary>
        private static readonly string DefaultCacheDirectory = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "JalviBex", "NS", "default", "Radar");
        private static readonly string ObsoleteCacheDirectory = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
            "JalviBex", "Radar");

        private static readonly string CacheFilePath = System.IO.Path.Combine(DefaultCacheDirectory, CacheFile);

        private static readonly Encoding DefaultEncoding = System.Text.Encoding.UTF8;

        /// <summary>
        /// Data older than this relative to the cached collection is resent even when nothing else
        /// changed.
        /// </summary>
        private static readonly TimeSpan MaxTimeSpanBetweenCollection = TimeSpan.FromDays(7);

        private static readonly Logger Log = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Loaded once and kept for the life of the process; a later SaveCache does not refresh it.
        /// </summary>
        private static WindowsReaDataCollector _cachedData;

        /// <summary>
        /// The cache directory is never created here; if it is missing, nothing is saved. Only
        /// UnauthorizedAccessException is caught from the delete and the write, so other I/O errors
        /// reach the caller.
        /// </summary>
        internal static void SaveCache(string data)
        {
            if (!Directory.Exists(DefaultCacheDirectory))
            {
                Log.Warn("Proper data location is not present thus unable to cache data.");
                return;
            }
            if (Directory.Exists(ObsoleteCacheDirectory))
            {
                try
                {
                    Directory.Delete(ObsoleteCacheDirectory, true);
                    Log.Debug(
                        "The old (no longer valid) data cache location has been deleted successfully.");
                }
                catch (UnauthorizedAccessException)
                {
                    Log.Warn(
                        "Insuficient privileges to get rid of the old (no longer valid) data cache location.");
                }
            }

            try
            {
                File.WriteAllText(CacheFilePath, data, DefaultEncoding);
            }
            catch (UnauthorizedAccessException)
            {
                Log.Warn("Insuficient privileges to save data cache.");
                return;
            }

            Log.Info("Data cache has been saved successfully.");
        }

        /// <summary>
        /// Returns true when there is no usable cache. Otherwise the checks run in order: age, then
        /// counts, then ordered software and update lists, then observed ports. The first
        /// difference found decides the result.
        /// </summary>
        internal static bool IsSendingRequired(WindowsReaDataCollector latestData)
        {
            if (!TryInitializeCachedData())
            {
                return true;
            }

            // If either end time is null, the difference is null and the comparison below is
            // false, so the age check is skipped. With end times ten days apart, the difference is
            // 240 hours, which exceeds 7 days and is logged as 240.
            var timeDifference = latestData.CollectionInfoData?.EndDateTime -
                                 _cachedData.CollectionInfoData?.EndDateTime;

            if (timeDifference > MaxTimeSpanBetweenCollection)
            {
                Log.Debug(
                    $"Maximal allowed time span of {MaxTimeSpanBetweenCollection.TotalDays} days " +
                    $"between the current and the last collection has been exceeded ({timeDifference.Value.TotalHours:0} hours).");
                return true;
            }

            // Count checks come first because they are cheaper than sorting and comparing the full
            // lists.
            if (latestData.WindowsInstalledSoftwareInfoData.Count() !=
                _cachedData.WindowsInstalledSoftwareInfoData.Count())
            {
                Log.Info(
                    "The number of installed software currently collected is different to the last one sent.");
                return true;
            }

            if (latestData.WindowsMissingUpdatesInfoData.Count() !=
                _cachedData.WindowsMissingUpdatesInfoData.Count())
            {
                Log.Info(
                    "The number of missing updates currently collected is different to the last one sent.");
                return true;
            }

            // Both lists are sorted by the same key so that collection order does not matter.
            // SequenceEqual then compares element pairs with their default equality.
            if (!latestData
                .WindowsInstalledSoftwareInfoData
                .OrderBy(s => s.Entry)
                .SequenceEqual(_cachedData
                    .WindowsInstalledSoftwareInfoData
                    .OrderBy(s => s.Entry)))
            {
                Log.Info(
                    "Installed software list currently collected is different to the last one sent.");
                return true;
            }

            if (!latestData
                .WindowsMissingUpdatesInfoData
                .OrderBy(m => m.WindowsUpdateInfo.UpdateId)
                .SequenceEqual(_cachedData
                    .WindowsMissingUpdatesInfoData
                    .OrderBy(m => m.WindowsUpdateInfo.UpdateId)))
            {
                Log.Info(
                    "Missing updates list currently collected is different to the last one sent.");
                return true;
            }

            // Ports are compared in the order GetObservedPorts returns them, without extra
            // sorting.
            var latestPortInfo = latestData.PortsInfoData.GetObservedPorts();
            var cachedPortInfo = _cachedData.PortsInfoData.GetObservedPorts();

            if (!latestPortInfo.SequenceEqual(cachedPortInfo))
            {
                Log.Info(
                    "Active port listeners list currently collected is different to the last one sent.");
                return true;
            }

            return false;
        }

        /// <summary>
        /// The current file takes priority. The obsolete file is used only when the current one is
        /// absent. An empty file, unreadable content or a deserialized null all count as no cache.
        /// </summary>
        private static bool TryInitializeCachedData()
        {
            if (_cachedData != null)
            {
                return true;
            }

            var filePath = CacheFilePath;
            if (!File.Exists(CacheFilePath))
            {
                var obsoleteCacheFilePath = Path.Combine(ObsoleteCacheDirectory, CacheFile);
                if (!File.Exists(obsoleteCacheFilePath))
                {
                    return false;
                }
                Log.Warn("Old data cache location is in use for reading.");
                filePath = obsoleteCacheFilePath;
            }

            try
            {
                var data = File.ReadAllText(filePath, DefaultEncoding);
                if (string.IsNullOrEmpty(data))
                {
                    Log.Warn(
                        "Data cache does not contain any content. Thus no data to compare with available.");
                    return false;
                }
                // A deserialized "null" leaves _cachedData null, which counts as no cache below.
                _cachedData = JsonConvert.DeserializeObject<WindowsReaDataCollector>(data);
            }
            catch (UnauthorizedAccessException)
            {
                Log.Warn(
                    "Insuficient privileges to read in data cache conetnt. Thus, no data to compare with available.");
                return false;
            }
            catch (Exception ex)
            {
                Log.Warn(ex,
                    "Cannot deserialze cached data. It must have been malformed. Thus no data to compare with available.");
                return false;
            }

            return _cachedData != null;
        }
    }
}

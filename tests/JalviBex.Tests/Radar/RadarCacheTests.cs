using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading.Tasks;
using JalviBex.RadarTools.Utilities;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Radar.SystemCollector;
using Radar.SystemCollector.Entities;
using Radar.SystemCollector.Modes.Implementation.Windows;
using Radar.SystemCollector.SSNG.Entities;
using Radar.SystemCollector.Windows.Rea.Implementation;
using Xunit;

namespace JalviBex.Tests.Radar
{
    /// <summary>
    /// Collect, compare with the cache and save it, through DataCacheUtility and its fixed folders under
    /// CommonApplicationData (/usr/share under Mono). The folders are created here and removed afterwards.
    /// </summary>
    [Collection("Radar cache")]
    public class RadarCacheTests : IDisposable
    {
        /// <summary>
        /// These paths must match the folders DataCacheUtility uses, since it takes no path from
        /// the test.
        /// </summary>
        private static readonly string Root = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "JalviBex");
        private static readonly string CacheDir = Path.Combine(Root, "NS", "default", "Radar");
        private static readonly string ObsoleteDir = Path.Combine(Root, "Radar");
        internal static readonly string CacheFile = Path.Combine(CacheDir, "RadarEndpointData.json");
        /// <summary>
        /// Only folders created here are listed, so Dispose never deletes ones that existed
        /// beforehand.
        /// </summary>
        private readonly List<string> _created = new List<string>();

        public RadarCacheTests()
        {
            // Clearing the static cache before and after each test keeps data loaded by one test
            // from deciding another.
            ResetCache();
        }

        public void Dispose()
        {
            foreach (var dir in _created)
                if (Directory.Exists(dir))
                    Directory.Delete(dir, true);
            ResetCache();
        }

        /// <summary>DataCacheUtility loads the cache once per process.</summary>
        private static void ResetCache()
        {
            typeof(DataCacheUtility).GetField("_cachedData", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
        }

        private void Create(string dir)
        {
            if (Directory.Exists(dir))
                return;
            Directory.CreateDirectory(dir);
            _created.Add(dir);
        }

        private static string ToJson(WindowsReaDataCollector data)
        {
            return JsonConvert.SerializeObject(data, new VersionConverter());
        }

        /// <summary>
        /// Baseline: end time 2026-01-01, two software entries, one missing update KB1 and port 22
        /// on 0.0.0.0. Each argument changes exactly one of these.
        /// </summary>
        private static WindowsReaDataCollector Data(int daysLater = 0, string entry = "bash 5.2", string updateId = "KB1")
        {
            return new WindowsReaDataCollector
            {
                CollectionInfoData = new CollectionInfo { EndDateTime = new DateTime(2026, 1, 1).AddDays(daysLater) },
                WindowsInstalledSoftwareInfoData = new List<InstalledSoftwareInfo>
                {
                    new InstalledSoftwareInfo { Entry = "apt 2.6" }, new InstalledSoftwareInfo { Entry = entry }
                },
                WindowsMissingUpdatesInfoData = new List<MissingUpdateInfo>
                {
                    new MissingUpdateInfo { WindowsUpdateInfo = new WindowsUpdateInfo { UpdateId = updateId } }
                },
                PortsInfoData = new List<PortsInfo>
                {
                    new PortsInfo { IpAddress = "0.0.0.0", PortsBound = new List<LimitedPortInfo> { new LimitedPortInfo(22) } }
                }
            };
        }

        [Fact]
        public async Task CollectCompareAndSaveFollowTheListeningPorts()
        {
            Create(CacheDir);
            Create(ObsoleteDir);
            TcpListener listener = null;
            int port = 0;
            // Only listed ports are reported, so an arbitrary free port would not show up. The
            // test needs 8080 or 8888 to be free.
            foreach (var candidate in new[] { 8080, 8888 })
            {
                try
                {
                    listener = new TcpListener(IPAddress.Any, candidate);
                    listener.Start();
                    port = candidate;
                    break;
                }
                catch (SocketException)
                {
                    listener = null;
                }
            }
            Assert.NotNull(listener);

            WindowsReaDataCollector first;
            try
            {
                // Stopping in finally closes the port even if collection throws. The second
                // collection must no longer see it.
                first = await new ReaMode().Execute(60);
            }
            finally
            {
                listener.Stop();
            }
            Assert.Contains(new LimitedPortInfo(port), first.PortsInfoData.GetObservedPorts());
            // With no cache yet, sending is required.
            Assert.True(DataCacheUtility.IsSendingRequired(first));

            DataCacheUtility.SaveCache(ToJson(first));
            Assert.True(File.Exists(CacheFile));
            // Saving also removes the obsolete folder.
            Assert.False(Directory.Exists(ObsoleteDir));

            // Reloading from the file just written gives the same data, so nothing needs sending.
            ResetCache();
            Assert.False(DataCacheUtility.IsSendingRequired(first));

            var second = await new ReaMode().Execute(60);
            Assert.DoesNotContain(new LimitedPortInfo(port), second.PortsInfoData.GetObservedPorts());
            ResetCache();
            // The closed port changes the port list, so sending is required again.
            Assert.True(DataCacheUtility.IsSendingRequired(second));
        }

        /// <summary>
        /// Eight days is past the one-week limit, and each other row changes one list. Equal data
        /// within the week gives false, as the obsolete-cache test shows.
        /// </summary>
        [Theory]
        [InlineData(8, "bash 5.2", "KB1", true)]
        [InlineData(0, "bash 5.3", "KB1", true)]
        [InlineData(0, "bash 5.2", "KB2", true)]
        public void SendingIsRequiredWhenAWeekPassedOrTheListsDiffer(int daysLater, string entry, string updateId, bool expected)
        {
            Create(CacheDir);
            File.WriteAllText(CacheFile, ToJson(Data()));

            Assert.Equal(expected, DataCacheUtility.IsSendingRequired(Data(daysLater, entry, updateId)));
        }

        [Fact]
        public void TheObsoleteCacheIsReadWhenTheCurrentOneIsMissing()
        {
            Create(ObsoleteDir);
            File.WriteAllText(Path.Combine(ObsoleteDir, "RadarEndpointData.json"), ToJson(Data()));

            Assert.False(DataCacheUtility.IsSendingRequired(Data()));
        }

        /// <summary>
        /// "null" parses to a null object and the second content is truncated JSON. Both count as
        /// having no cache.
        /// </summary>
        [Theory]
        [InlineData("null")]
        [InlineData("{\"CollectionInfoData\":")]
        public void AnUnreadableCacheRequiresSending(string content)
        {
            Create(CacheDir);
            File.WriteAllText(CacheFile, content);

            Assert.True(DataCacheUtility.IsSendingRequired(Data()));
        }

        [Fact]
        public void SaveCacheWritesNothingWithoutItsFolder()
        {
            Assert.False(Directory.Exists(CacheDir));

            DataCacheUtility.SaveCache(ToJson(Data()));

            Assert.False(Directory.Exists(CacheDir));
        }
    }
}

using System;
using System.IO;
using Xunit;

namespace JalviBex.Tests.Radar
{
    /// <summary>
    /// 038 RadarTools (selvizo.exe) run under Mono against the native stand-in. No valid subscription is ever stored,
    /// so a run ends at the subscription check.
    /// </summary>
    [Collection("Radar cache")]
    public class RadarExeTests : IDisposable
    {
        /// <summary>
        /// A fresh data folder per test instance keeps settings from carrying over between runs.
        /// </summary>
        private readonly string _data = Path.Combine(Path.GetTempPath(), "jb-radar-" + Guid.NewGuid().ToString("N"));

        public RadarExeTests()
        {
            Directory.CreateDirectory(Path.Combine(_data, "system"));
        }

        public void Dispose()
        {
            Directory.Delete(_data, true);
        }

        private int Run(string args)
        {
            return ConsoleProgram.Run("selvizo.exe", args, _data);
        }

        private string Setting(string name)
        {
            string file = Path.Combine(_data, "system", name);
            return File.Exists(file) ? File.ReadAllText(file) : null;
        }

        [Fact]
        public void RunWithoutValidSubscriptionEndsExpiredAndDisabledWithNothingSent()
        {
            // The status starts as "ok" so the switch to "disabled" is visible.
            File.WriteAllText(Path.Combine(_data, "system", "status.common.radar.main_status"), "\"ok\"");

            Assert.Equal(0, Run(""));

            Assert.Equal("\"subscription_expired\"", Setting("status.common.radar.detailed_status"));
            Assert.Equal("\"disabled\"", Setting("status.common.radar.main_status"));
            Assert.Null(Setting("common.radar.enabled"));
            Assert.False(File.Exists(Path.Combine(_data, "telemetry.log")));
            // The run stops at the subscription check, before anything is collected, sent or
            // cached.
            Assert.False(File.Exists(RadarCacheTests.CacheFile));
        }

        [Fact]
        public void AnyArgumentEndsTheRunWithoutWriting()
        {
            // An argument ends the run before any setting is written, still with exit code 0.
            Assert.Equal(0, Run("x"));
            Assert.Empty(Directory.GetFileSystemEntries(Path.Combine(_data, "system")));
        }
    }
}

using System;
using System.Diagnostics;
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
            string output = AppDomain.CurrentDomain.BaseDirectory;
            string root = output;
            while (!File.Exists(Path.Combine(root, "JalviBex.sln")))
                root = Path.GetDirectoryName(root.TrimEnd(Path.DirectorySeparatorChar));

            var start = new ProcessStartInfo("mono", "\"" + Path.Combine(output, "selvizo.exe") + "\" " + args)
            {
                UseShellExecute = false,
                WorkingDirectory = root,
                RedirectStandardOutput = true,
                RedirectStandardError = true
            };
            start.EnvironmentVariables["MONO_CONFIG"] = Path.Combine(root, "stubs", "mono.config");
            start.EnvironmentVariables["JALVIBEX_STUB_DATA"] = _data;
            using (var process = Process.Start(start))
            {
                process.StandardOutput.ReadToEnd();
                process.StandardError.ReadToEnd();
                Assert.True(process.WaitForExit(60000), "selvizo did not exit");
                return process.ExitCode;
            }
        }

        private string Setting(string name)
        {
            string file = Path.Combine(_data, "system", name);
            return File.Exists(file) ? File.ReadAllText(file) : null;
        }

        [Fact]
        public void RunWithoutValidSubscriptionEndsExpiredAndDisabledWithNothingSent()
        {
            File.WriteAllText(Path.Combine(_data, "system", "status.common.radar.main_status"), "\"ok\"");

            Assert.Equal(0, Run(""));

            Assert.Equal("\"subscription_expired\"", Setting("status.common.radar.detailed_status"));
            Assert.Equal("\"disabled\"", Setting("status.common.radar.main_status"));
            Assert.Null(Setting("common.radar.enabled"));
            Assert.False(File.Exists(Path.Combine(_data, "telemetry.log")));
            Assert.False(File.Exists(RadarCacheTests.CacheFile));
        }

        [Fact]
        public void AnyArgumentEndsTheRunWithoutWriting()
        {
            Assert.Equal(0, Run("x"));
            Assert.Empty(Directory.GetFileSystemEntries(Path.Combine(_data, "system")));
        }
    }
}

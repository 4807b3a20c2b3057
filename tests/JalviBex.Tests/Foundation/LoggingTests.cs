using System;
using System.IO;
using System.Linq;
using JalviBex.Ccf;
using JalviBex.Logging;
using JalviBex.NLog;
using JalviBex.OneClient;
using Xunit;
using LogLevel = global::NLog.LogLevel;
using LogEventInfo = global::NLog.LogEventInfo;

namespace JalviBex.Tests.Foundation
{
    [Collection("Serial")]
    public class LoggingTests
    {
        private const string RootLogging = RegistryValues.Root + @"\CCF\Logging";
        private const string GlobalLogging = @"SOFTWARE\JalviBex\CCF\Logging";

        private static string ReadShared(string path)
        {
            // The logger still holds the file open for writing, so the reader has to share
            // ReadWrite and Delete.
            using (var stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete))
            using (var reader = new StreamReader(stream))
            {
                return reader.ReadToEnd();
            }
        }

        [Fact]
        public void LoggingScopeWritesItsBannersToTheComponentLog()
        {
            var dir = Path.Combine(Path.GetTempPath(), "jb-log-" + Guid.NewGuid().ToString("N"));
            try
            {
                using (new RegistryValues().Set(RootLogging, "RootPath", dir))
                {
                    var log = Path.Combine(dir, "TestComp.log");
                    using (new LoggingScope("TestComp"))
                    {
                        var started = ReadShared(log).Split('\n').Single(l => l.Contains("*** LOGGING STARTED ***"));
                        // The start banner is written at Info level, marked " I: ".
                        Assert.Contains(" I: ", started);
                    }
                    Assert.Contains("*** LOGGING ENDED ***", ReadShared(log));
                }
            }
            finally
            {
                if (Directory.Exists(dir)) Directory.Delete(dir, true);
            }
        }

        [Fact]
        public void LoggingConfigDefaultsWithoutRegistry()
        {
            var config = new LoggingConfig("TestComp");
            // With no registry values: Info level, 2 rotated files, 102400 as maximum size, and a
            // Log folder under the system data path.
            Assert.Equal(Ccf.DebugLevel.Info, config.Level);
            Assert.Equal(2u, config.RotateCount);
            Assert.Equal(102400u, config.MaxSize);
            Assert.Equal(Path.Combine(Resolvers.RootSystemDataPath, "Log"), config.RootPath);
        }

        [Fact]
        public void LoggingConfigLetsTheMoreSpecificKeyWin()
        {
            // The namespace key overrides the company-wide key.
            using (var registry = new RegistryValues().Set(GlobalLogging, "LogLevel", 2).Set(RootLogging, "LogLevel", 5))
            {
                Assert.Equal(Ccf.DebugLevel.Debug, new LoggingConfig("TestComp").Level);

                // A component subkey overrides the namespace key only for that component; a
                // sibling component keeps the namespace value.
                registry.Set(RootLogging + @"\ui\App", "LogLevel", 6);
                Assert.Equal(Ccf.DebugLevel.Verbose, new LoggingConfig(@"ui\App").Level);
                Assert.Equal(Ccf.DebugLevel.Debug, new LoggingConfig(@"ui\Other").Level);

                // A string value is stored as REG_SZ rather than DWORD; with it in place the level
                // comes out as Error.
                registry.Set(RootLogging, "LogLevel", "6");
                Assert.Equal(Ccf.DebugLevel.Error, new LoggingConfig("TestComp").Level);
            }
        }

        [Fact]
        public void ConfiguratorMapsTheLevelToItsRules()
        {
            using (var registry = new RegistryValues().Set(RootLogging, "LogLevel", 7))
            {
                // Level 7 is outside the accepted range and throws.
                Assert.Throws<ArgumentOutOfRangeException>(() => Configurator.LoadFromCcfRegistry("TestComp"));

                registry.Set(RootLogging, "LogLevel", 0);
                var fileRule = Configurator.LoadFromCcfRegistry("TestComp").LoggingRules.Single(r => r.Targets.Any(t => t.Name == "fileTarget"));
                // Level 0 leaves the file rule with no levels enabled.
                Assert.Empty(fileRule.Levels);

                registry.Set(RootLogging, "LogLevel", 4).Set(RootLogging, "DebugOutputLogging", 1);
                // The debug target rule appears only when DebugOutputLogging is 1; at level 4 it
                // covers Info and above but not Debug.
                var debugRule = Configurator.LoadFromCcfRegistry("TestComp").LoggingRules.Single(r => r.Targets.Any(t => t.Name == "debugTarget"));
                Assert.True(debugRule.IsLoggingEnabledForLevel(LogLevel.Info));
                Assert.True(debugRule.IsLoggingEnabledForLevel(LogLevel.Fatal));
                Assert.False(debugRule.IsLoggingEnabledForLevel(LogLevel.Debug));
            }
        }

        [Fact]
        public void RenderersWriteTheCcfMarkers()
        {
            var level = new NLog.DebugLevel();
            Assert.Equal(".W", level.Render(LogEventInfo.Create(LogLevel.Warn, "l", "m")));
            Assert.Equal("*F", level.Render(LogEventInfo.Create(LogLevel.Fatal, "l", "m")));
            // The process id renders as lowercase hex, at least four digits.
            Assert.Matches("^[0-9a-f]{4,}$", new ProcessId().Render(LogEventInfo.CreateNullEvent()));
        }
    }
}

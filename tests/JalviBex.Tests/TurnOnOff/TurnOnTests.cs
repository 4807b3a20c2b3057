using System;
using System.IO;
using Xunit;

namespace JalviBex.Tests.TurnOnOff
{
    /// <summary>
    /// 043 TurnOn run from its exe under Mono against the native stand-in, one data folder per test.
    /// </summary>
    public class TurnOnTests : IDisposable
    {
        /// <summary>
        /// This setting holds a counter stored as the file's text.
        /// </summary>
        private const string UnloadTrigger = "user/windows.computer_security.internal.unload_turnon_trigger";
        /// <summary>
        /// xUnit creates a new instance per test, so every test gets its own empty data folder.
        /// </summary>
        private readonly string _data = Path.Combine(Path.GetTempPath(), "jb-turnon-" + Guid.NewGuid().ToString("N"));

        public TurnOnTests()
        {
            Directory.CreateDirectory(_data);
        }

        public void Dispose()
        {
            Directory.Delete(_data, true);
        }

        private int Run(string args, bool withData = true)
        {
            // Passing null for the data folder leaves the program with no reachable store.
            return ConsoleProgram.Run("JalviBex.TurnOn.exe", args, withData ? _data : null);
        }

        private string Setting(string path)
        {
            string file = Path.Combine(_data, path);
            return File.Exists(file) ? File.ReadAllText(file) : null;
        }

        /// <summary>
        /// The "/", "--" and "-a" prefixes are all accepted, and names and values are matched
        /// case-insensitively. Text after a second "=" does not stop DeepGuard from being enabled.
        /// </summary>
        [Theory]
        [InlineData("/action=TurnOnFirewall --action=turnonrealtimescanning",
            "system/windows.firewall.winfw_enabled", "system/windows.realtime_scanning.scanning_enabled")]
        [InlineData("-a=TurnOnDeepGuard=x",
            "system/windows.realtime_scanning.deepguard.deepguard_enabled", "system/windows.realtime_scanning.deepguard.deepguard_enabled")]
        public void EachActionSwitchesItsFeatureOn(string args, string first, string second)
        {
            Assert.Equal(0, Run(args));
            Assert.Equal("true", Setting(first));
            Assert.Equal("true", Setting(second));
        }

        [Fact]
        public void RepeatedProtectionCountsTheUnloadTriggerTwiceAsSystem()
        {
            // Each repeat increments the counter, and no user-level protection trigger is written.
            Assert.Equal(0, Run("/ACTION=TurnOnProtection -a=turnonprotection"));
            Assert.Equal("2", Setting(UnloadTrigger));
            Assert.Null(Setting("user/windows.computer_security.internal.triggers.protection_turn_on"));
        }

        /// <summary>
        /// An argument without a prefix is ignored. Exit code 0 with nothing written means no
        /// action ran.
        /// </summary>
        [Theory]
        [InlineData("/action=Foo")]
        [InlineData("action=TurnOnFirewall")]
        [InlineData("")]
        public void UnknownActionsChangeNothing(string args)
        {
            Assert.Equal(0, Run(args));
            Assert.Empty(Directory.GetFileSystemEntries(_data));
        }

        [Fact]
        public void UnreachableStoreExitsOne()
        {
            Assert.Equal(1, Run("/action=TurnOnFirewall", withData: false));
        }

        /// <summary>
        /// A non-numeric counter makes the protection action fail. The firewall action after it
        /// never runs, and the exit code is 1.
        /// </summary>
        [Fact]
        public void FailingActionStopsTheRest()
        {
            Directory.CreateDirectory(Path.Combine(_data, "user"));
            File.WriteAllText(Path.Combine(_data, UnloadTrigger), "not a number");
            Assert.Equal(1, Run("/action=TurnOnProtection /action=TurnOnFirewall"));
            Assert.Null(Setting("system/windows.firewall.winfw_enabled"));
        }
    }
}

using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using JalviBex.Tools;
using JalviBex.Utils;
using JalviBex.Wpf.Commands;
using Xunit;

namespace JalviBex.Tests.Foundation
{
    public class CommandsTests
    {
        [Fact]
        public void RelayCommandHandsOnTheParameterAndAsksThePredicate()
        {
            object received = null;
            var command = new RelayCommand(p => received = p);
            command.Execute("p");
            Assert.Equal("p", received);
            Assert.True(command.CanExecute(null));
            // The predicate decides CanExecute; with no predicate the command is always
            // executable.
            Assert.False(new RelayCommand(p => { }, p => false).CanExecute(null));
            Assert.Throws<ArgumentNullException>(() => new RelayCommand(null));
        }

        [Theory]
        [InlineData("https://a.example", true)]
        [InlineData("http://a.example", false)]
        [InlineData("not a uri", false)]
        [InlineData(null, false)]
        public void OpenUrlCommandTakesHttpsStrings(string url, bool expected)
        {
            Assert.Equal(expected, new OpenUrlCommand().CanExecute(url));
        }

        [Fact]
        public void OpenUrlCommandTakesAnyUriButNoOtherObject()
        {
            // A Uri instance is accepted whatever its scheme; any other object type is refused.
            Assert.True(new OpenUrlCommand().CanExecute(new Uri("http://a.example")));
            Assert.False(new OpenUrlCommand().CanExecute(42));
        }

        [Fact]
        public void ElevationIsOfferedOnlyToNonAdministrators()
        {
            // This test assumes it runs elevated; under a non-administrator account the first
            // assert fails.
            Assert.True(GroupMembership.IsAdministrator());
            Assert.False(new ElevateCurrentApplicationCommand().CanExecute(null));
        }

        [Fact]
        public void FireAndForgetHandsAFaultToTheHandler()
        {
            var failure = new InvalidOperationException("x");
            Exception received = null;
            using (var handled = new ManualResetEventSlim())
            {
                // The handler gets the very exception thrown, not a wrapping AggregateException.
                Task.Run(() => throw failure).FireAndForgetSafeAsync(ex => { received = ex; handled.Set(); });
                Assert.True(handled.Wait(TimeSpan.FromSeconds(10)));
            }
            Assert.Same(failure, received);

            var called = false;
            Task.CompletedTask.FireAndForgetSafeAsync(ex => called = true);
            Assert.False(called);
        }
    }

    /// <summary>
    /// Tests that change shared registry keys share this collection so xUnit never runs them in
    /// parallel.
    /// </summary>
    [Collection("Serial")]
    public class CommandsRegistryTests
    {
        /// <summary>
        /// Registered UIs are values under this key: value name is the UI name, data is the program
        /// path.
        /// </summary>
        private const string UiKey = RegistryValues.Root + @"\OneClient\ui";

        [Fact]
        public void RegisteredUiIsLaunchedAndReportsItsExitCode()
        {
            using (var registry = new RegistryValues().Set(UiKey, "TestUi", "/bin/sh"))
            using (var exited = new ManualResetEventSlim())
            {
                Assert.True(OneclientUI.Exists("TestUi"));
                Assert.False(OneclientUI.Exists(null));
                Assert.False(OneclientUI.Exists("Missing"));
                Assert.True(new OpenUICommand().CanExecute("TestUi"));

                var exitCode = -1;
                // The exit code arrives later through the callback, hence the wait.
                Assert.True(OpenUICommand.OpenUI("TestUi", "-c \"exit 3\"", code => { exitCode = code; exited.Set(); }));
                Assert.True(exited.Wait(TimeSpan.FromSeconds(20)));
                Assert.Equal(3, exitCode);
                // An unregistered name returns false instead of launching anything.
                Assert.False(OpenUICommand.OpenUI("Missing", "", code => { }));
            }
        }

        [Fact]
        public void OpenCommandRunsTheRegisteredProgram()
        {
            using (new RegistryValues().Set(RegistryValues.Root + @"\OneClient", "OpenCommand", "/bin/true"))
            {
                Assert.True(new OpenCommand().CanExecute("--renew"));
                Assert.True(OpenCommand.Execute("--renew"));
                // An empty argument string is refused even while the program is registered.
                Assert.False(OpenCommand.Execute(""));
            }

            // After the values are removed, both CanExecute and Execute refuse.
            Assert.False(new OpenCommand().CanExecute("--renew"));
            Assert.False(OpenCommand.Execute("--renew"));
        }

        [Fact]
        public void SupportToolCommandsNeedTheirRegisteredFile()
        {
            var file = Path.GetTempFileName();
            try
            {
                // Before the values are set the commands are not executable; the registered path
                // is what enables them.
                Assert.False(new StartConnectivityToolCommand().CanExecute(null));
                Assert.False(new StartDiagnosticsToolCommand().CanExecute(null));
                using (new RegistryValues()
                    .Set(UiKey, "ConnectionChecker", file)
                    .Set(RegistryValues.Root + @"\StartMenuManager", "SupportToolShortcut", file))
                {
                    Assert.True(new StartConnectivityToolCommand().CanExecute(null));
                    Assert.True(new StartDiagnosticsToolCommand().CanExecute(null));
                }
            }
            finally
            {
                File.Delete(file);
            }
        }
    }
}

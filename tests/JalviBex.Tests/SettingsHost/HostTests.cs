using System;
using System.Collections.Generic;
using System.IO;
using System.Resources;
using JalviBex.Gui.Settings;
using JalviBex.UI.Settings;
using Xunit;

namespace JalviBex.Tests.SettingsHost
{
    /// <summary>
    /// The settings host (040): command-line options and the plugin manager of its plugin API (031).
    /// </summary>
    public class HostTests
    {
        /// <summary>
        /// Option names are case sensitive. When an option repeats, the first one wins. Absent
        /// options are left out of ToString, and no arguments give an empty string.
        /// </summary>
        [Theory]
        [InlineData(new[] { "/SelectedTab=UpdatesView", "/SelectedTabParams=CheckNow" }, "UpdatesView", "CheckNow", "/SelectedTab=UpdatesView /SelectedTabParams=CheckNow")]
        [InlineData(new[] { "/SelectedTab=A", "/SelectedTab=B" }, "A", null, "/SelectedTab=A")]
        [InlineData(new[] { "/selectedtab=x" }, null, null, "")]
        [InlineData(new string[0], null, null, "")]
        [InlineData(new[] { "/SelectedTabParams=x" }, null, "x", "/SelectedTabParams=x")]
        public void ProgramOptionsParseAndRebuild(string[] args, string tab, string parameters, string text)
        {
            var options = new ProgramOptions(args);

            Assert.Equal(tab, options.SelectedTab);
            Assert.Equal(parameters, options.SelectedTabParams);
            Assert.Equal(text, options.ToString());
            // A second launch sends ToString() and the first splits it at whitespace.
            var forwarded = new ProgramOptions(options.ToString().Split());
            Assert.Equal(tab, forwarded.SelectedTab);
            Assert.Equal(parameters, forwarded.SelectedTabParams);
        }

        [Fact]
        public void MissingPluginFolderLeavesNoPages()
        {
            // A folder that does not exist yields no plugins and no exception.
            using (var manager = new SettingsPluginManager(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"))))
            {
                manager.LoadPlugins(null, null);
                Assert.Empty(manager.Plugins);
            }
        }

        [Fact]
        public void FilesThatAreNoPluginsAreSkipped()
        {
            var folder = Path.Combine(Path.GetTempPath(), "jb-plugins-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            try
            {
                var junk = new byte[512];
                // A fixed seed writes the same bytes on every run.
                new Random(1).NextBytes(junk);
                File.WriteAllBytes(Path.Combine(folder, "junk.dll"), junk);
                File.WriteAllText(Path.Combine(folder, "readme.txt"), "not a plugin");

                var manager = new SettingsPluginManager(folder);
                manager.LoadPlugins(null, null);
                Assert.Empty(manager.Plugins);

                // A second Dispose does nothing. After disposal, both loading and reading the
                // plugins throw.
                manager.Dispose();
                manager.Dispose();
                Assert.Throws<ObjectDisposedException>(() => manager.LoadPlugins(null, null));
                Assert.Throws<ObjectDisposedException>(() => manager.Plugins);
            }
            finally
            {
                Directory.Delete(folder, true);
            }
        }

        [Fact]
        public void ThemeShipsWithTheApi()
        {
            // SettingsPluginView's default style (its template) is found only under this key.
            var assembly = typeof(SettingsPluginAttribute).Assembly;
            using (var stream = assembly.GetManifestResourceStream("JalviBex.SettingsUI.Plugin.Api.g.resources"))
            using (var reader = new ResourceReader(stream))
            {
                var keys = new List<string>();
                var entries = reader.GetEnumerator();
                while (entries.MoveNext())
                {
                    // Resource keys are lower-case relative paths.
                    keys.Add((string)entries.Key);
                }
                Assert.Contains("themes/generic.baml", keys);
            }
        }
    }
}

using System;
using System.IO;
using JalviBex.Latebound;
using Xunit;

namespace JalviBex.Tests.WpfLibraries
{
    public class LateboundConfigTests : IDisposable
    {
        /// <summary>
        /// A unique root per test, removed in Dispose.
        /// </summary>
        private readonly string _root = Path.Combine(Path.GetTempPath(), "jb-latebound-" + Guid.NewGuid().ToString("N"));

        public LateboundConfigTests()
        {
            Directory.CreateDirectory(_root);
        }

        public void Dispose()
        {
            Directory.Delete(_root, true);
        }

        private void Write(string relativePath, string text)
        {
            var path = Path.Combine(_root, relativePath);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, text);
        }

        /// <summary>
        /// Only files named App.json count, at any depth. Other.json is ignored. Root entries come
        /// first, and each ParentPath is the folder of its config file.
        /// </summary>
        [Fact]
        public void Initialize_MergesRootAndSubfolderConfigs_RootFirst()
        {
            Write("App.json", "{\"localization\":[{\"type\":\"xml\",\"path\":\"a.xml\"}]}");
            Write(Path.Combine("sub", "App.json"), "{\"localization\":[{\"type\":\"xaml\",\"path\":\"b.xaml\"}]}");
            Write(Path.Combine("other", "Other.json"), "{\"localization\":[{\"type\":\"xml\",\"path\":\"c.xml\"}]}");

            var config = new LateboundConfig(_root, "App");

            Assert.True(config.Initialize());
            var items = config.Items["localization"];
            Assert.Equal(2, items.Count);
            Assert.Equal("xml", items[0].Type);
            Assert.Equal("a.xml", items[0].Path);
            Assert.Equal(_root, items[0].ParentPath);
            Assert.Equal("xaml", items[1].Type);
            Assert.Equal(Path.Combine(_root, "sub"), items[1].ParentPath);
        }

        /// <summary>
        /// Truncated JSON and a "null" document are skipped without failing Initialize. The valid
        /// root entry is kept.
        /// </summary>
        [Fact]
        public void Initialize_SkipsMalformedConfig()
        {
            Write("App.json", "{\"localization\":[{\"type\":\"xml\",\"path\":\"a.xml\"}]}");
            Write(Path.Combine("sub", "App.json"), "{\"localization\":[{");
            Write(Path.Combine("empty", "App.json"), "null");

            var config = new LateboundConfig(_root, "App");

            Assert.True(config.Initialize());
            Assert.Single(config.Items["localization"]);
        }

        /// <summary>
        /// Initialize returns false when no App.json exists anywhere under the root.
        /// </summary>
        [Fact]
        public void Initialize_WithoutConfigFiles_ReturnsFalse()
        {
            Assert.False(new LateboundConfig(_root, "App").Initialize());
        }
    }
}

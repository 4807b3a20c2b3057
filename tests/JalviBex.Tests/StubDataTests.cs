using System;
using System.IO;

namespace JalviBex.Tests
{
    /// <summary>
    /// Base of the tests that give the native stand-in's settings store and telemetry log a data folder
    /// (JALVIBEX_STUB_DATA) of their own for each test, and put the previous one back afterwards.
    /// </summary>
    public abstract class StubDataTests : IDisposable
    {
        protected const string DataVariable = "JALVIBEX_STUB_DATA";
        private readonly string _previous = Environment.GetEnvironmentVariable(DataVariable);
        protected readonly string _root = Path.Combine(Path.GetTempPath(), "jb-" + Guid.NewGuid().ToString("N"));

        protected StubDataTests()
        {
            Directory.CreateDirectory(_root);
            Environment.SetEnvironmentVariable(DataVariable, _root);
        }

        public void Dispose()
        {
            Environment.SetEnvironmentVariable(DataVariable, _previous);
            Directory.Delete(_root, true);
        }
    }
}

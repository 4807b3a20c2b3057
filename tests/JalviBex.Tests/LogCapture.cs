using System;
using System.Linq;
using NLog;
using NLog.Config;
using NLog.Targets;

namespace JalviBex.Tests
{
    /// <summary>
    /// Sends every NLog event to memory while it lives, then puts the previous configuration back.
    /// For tests in the Serial collection only.
    /// </summary>
    internal sealed class LogCapture : IDisposable
    {
        private readonly LoggingConfiguration _previous = LogManager.Configuration;
        private readonly MemoryTarget _target = new MemoryTarget { Layout = "${level}: ${message}" };

        public LogCapture()
        {
            var config = new LoggingConfiguration();
            config.AddRuleForAllLevels(_target);
            LogManager.Configuration = config;
        }

        public bool Contains(string text)
        {
            return _target.Logs.Any(line => line.Contains(text));
        }

        public void Dispose()
        {
            LogManager.Configuration = _previous;
        }
    }
}

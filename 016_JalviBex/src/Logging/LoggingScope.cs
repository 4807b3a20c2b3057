/*
 * Brackets a logging session. Construction replaces NLog's global configuration with one built
 * from the component's CCF registry settings. It then writes a start banner with the local UTC
 * offset, the session id and the calling assembly's file version. Dispose writes an end banner and
 * shuts NLog down, flushing its targets.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.Reflection;
using JalviBex.NLog;
using global::NLog;

namespace JalviBex.Logging
{
    public sealed class LoggingScope : IDisposable
    {
        public LoggingScope(string component)
        {
            // Set logging configuration to the given component using CCF registry settings
            LogManager.Configuration = Configurator.LoadFromCcfRegistry(component);

            _logger = LogManager.GetCurrentClassLogger();
            using (var myself = Process.GetCurrentProcess())
            {
                _logger.Info(string.Format("*** LOGGING STARTED *** (UTC{0}, session: 0x{1:x})", GetUtcString(), myself.SessionId));
            }
            // GetCallingAssembly reports the assembly that invoked this constructor, so the logged
            // version belongs to the host, not this library.
            var assembly = Assembly.GetCallingAssembly();
            var assemblyVersion = FileVersionInfo.GetVersionInfo(assembly.Location);
            _logger.Info(@"* Assembly version: " + assemblyVersion.FileVersion);
        }

        public void Dispose()
        {
            // Logged at Fatal so the end marker passes any configured level above No.
            _logger.Fatal("*** LOGGING ENDED ***\r\n");
            LogManager.Shutdown();
            GC.SuppressFinalize(this);
        }

        private static string GetUtcString()
        {
            var offset = TimeZoneInfo.Local.GetUtcOffset(DateTime.Now);
            // Hours and Minutes are both negative for western zones, hence the Abs calls, e.g.
            // −5:30 gives "-05:30".
            return string.Format(CultureInfo.InvariantCulture, "{0}{1:00}:{2:00}", offset < TimeSpan.Zero ? "-" : "+", Math.Abs(offset.Hours), Math.Abs(offset.Minutes));
        }

        private readonly Logger _logger;
    }
}

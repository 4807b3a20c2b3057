/*
 * Translates LoggingConfig into an NLog LoggingConfiguration. It always adds a file target with
 * size-based rolling archives. It also adds a debugger target when DebugOutput is set. Both
 * targets share one layout and a rule that covers all loggers from the configured level upward.
 * The static constructor registers this assembly's fs-* layout renderers first, so the layout's
 * custom tokens resolve.
 */
using System;
using System.Reflection;
using System.Text;
using JalviBex.Ccf;
using global::NLog;
using global::NLog.Config;
using global::NLog.Targets;
using LogLevel = global::NLog.LogLevel;

namespace JalviBex.NLog
{
    public static class Configurator
    {
        /// <summary>
        /// The layout writes the timestamp and the hex process.thread ids. For LoggingScope's own
        /// logger, it then writes a fixed " I: " tag; for all other loggers, it writes the level
        /// code and logger name. The message and any exception follow.
        /// </summary>
        private const string DefaultLayout = @"${date:format=yyyy-MM-dd HH\:mm\:ss.fff} [${fs-processid}.${fs-threadid}] ${when:when=logger='JalviBex.Logging.LoggingScope':inner= I\: :else=${fs-level}\: ${logger}\: }${message} ${exception:format=tostring}";

        /// <summary>
        /// A static constructor runs before LoadFromCcfRegistry's first use, so the renderers exist
        /// before any layout is assigned.
        /// </summary>
        static Configurator()
        {
            ConfigurationItemFactory.Default.RegisterItemsFromAssembly(Assembly.GetExecutingAssembly());
        }

        /// <summary>
        /// The registry can hold any integer, so values outside the enum throw here rather than
        /// picking a level silently.
        /// </summary>
        private static LogLevel ToLogLevel(Ccf.DebugLevel value)
        {
            switch (value)
            {
            case Ccf.DebugLevel.No:
                return LogLevel.Off;
            case Ccf.DebugLevel.Fatal:
                return LogLevel.Fatal;
            case Ccf.DebugLevel.Error:
                return LogLevel.Error;
            case Ccf.DebugLevel.Warning:
                return LogLevel.Warn;
            case Ccf.DebugLevel.Info:
                return LogLevel.Info;
            case Ccf.DebugLevel.Debug:
                return LogLevel.Debug;
            case Ccf.DebugLevel.Verbose:
                return LogLevel.Trace;
            default:
                throw new ArgumentOutOfRangeException("value");
            }
        }

        public static LoggingConfiguration LoadFromCcfRegistry(string component)
        {
            // CCF Logging configuration
            var config = new LoggingConfiguration();
            // Reading the registry happens here, in LoggingConfig's constructor.
            var ccfConfig = new LoggingConfig(component);

            // Add debugger output target & rule if it has been defined
            if (ccfConfig.DebugOutput)
            {
                using (var debuggerTarget = new DebuggerTarget("debugTarget"))
                {
                    debuggerTarget.Layout = DefaultLayout;
                    config.AddTarget(debuggerTarget);

                    // The debugger rule takes the configured level and everything above it, as
                    // the file rule does.
                    config.AddRule(ToLogLevel(ccfConfig.Level), LogLevel.Off, debuggerTarget, "*");
                }
            }

            // Create file output target
            using (var fileTarget = new FileTarget("fileTarget")
            {
                Encoding = Encoding.UTF8,
                LineEnding = LineEndingMode.CRLF,
                FileName = ccfConfig.Path,
                FileNameKind = FilePathKind.Absolute
            })
            {
                fileTarget.Layout = DefaultLayout;
                // MaxSize is already in bytes; the file is archived once it exceeds this size.
                fileTarget.ArchiveAboveSize = ccfConfig.MaxSize;
                fileTarget.ArchiveNumbering = ArchiveNumberingMode.Rolling;
                // Rolling numbering with RotateCount archives, e.g. 2 keeps two older files beside
                // the active log.
                fileTarget.MaxArchiveFiles = (int)ccfConfig.RotateCount;
                // Concurrent writes together with a kept-open file let several processes append to
                // the same log.
                fileTarget.ConcurrentWrites = true;
                fileTarget.KeepFileOpen = true;

                // Add file output target & rule
                config.AddTarget(fileTarget);
                config.AddRule(ToLogLevel(ccfConfig.Level), LogLevel.Off, fileTarget, "*");

                return config;
            }
        }
    }
}

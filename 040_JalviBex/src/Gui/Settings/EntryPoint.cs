/*
 * Enables crash dumps first, then runs the App inside a logging scope named "ui" plus the entry
 * assembly's name, so startup, run and disposal are all logged there.
 */
using System;
using System.IO;
using System.Reflection;
using JalviBex.Logging;
using JalviBex.Tools;

namespace JalviBex.Gui.Settings
{
    class EntryPoint
    {
        /// <summary>
        /// Normal execution entry point.
        /// </summary>
        /// <param name="args"></param>
        [System.STAThreadAttribute()]
        public static void Main(string[] args)
        {
            CrashDump.EnableCrashDumps();
            using (var loggingScope = new LoggingScope(
                Path.Combine(
                    "ui",
                    Assembly.GetEntryAssembly().GetName().Name)))
            {
                using (var sample = new App())
                {
                    // Run blocks until the application shuts down; the using then disposes the App
                    // before the logging scope closes.
                    sample.Run();
                }
            }
        }
    }
}

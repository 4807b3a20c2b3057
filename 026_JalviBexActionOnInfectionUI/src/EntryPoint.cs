/*
 * Runs the App inside crash-dump and logging scopes. The using blocks dispose in reverse order, so
 * the App and its single-instance guard are released before logging stops.
 */
using JalviBex.Logging;
using JalviBex.Tools;
using System;
using System.IO;
using System.Reflection;

namespace JalviBex.ActionOnInfectionUI
{
    static class EntryPoint
    {
        [STAThread]
        public static void Main(string[] args)
        {
            using (CrashDump.EnableCrashDumps())
            using (var loggingScope = new LoggingScope(Path.Combine("ui", Assembly.GetEntryAssembly().GetName().Name)))
            using (var app = new App())
            {
                app.Run();
            }
        }
    }
}

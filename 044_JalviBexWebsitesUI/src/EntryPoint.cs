/*
 * Runs the app on an STA thread inside crash-dump and logging scopes named after the entry
 * assembly, disposing them once Run returns.
 */
using System;
using System.IO;
using System.Reflection;
using JalviBex.Tools;
using JalviBex.Logging;

namespace JalviBex.WebsitesUI
{
    internal static class EntryPoint
    {
        [STAThread]
        public static void Main(string[] args)
        {
            using (CrashDump.EnableCrashDumps())
            using (new LoggingScope(Path.Combine("ui", Assembly.GetEntryAssembly().GetName().Name)))
            using (var app = new App())
            {
                app.Initialize(args);
                app.Run();
            }
        }
    }
}

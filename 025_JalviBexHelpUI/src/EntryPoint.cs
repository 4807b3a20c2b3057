/*
 * Entry point that wraps the App's whole lifetime in crash-dump and logging scopes. The log path
 * is named after the entry assembly under "ui". The nested usings dispose the App first, then
 * logging, then crash dumps.
 */
using JalviBex.Logging;
using System;
using System.CodeDom.Compiler;
using System.Reflection;

namespace JalviBex.HelpUI
{
    static class EntryPoint
    {
        [STAThread]
        public static void Main(string[] args)
        {
            var path = System.IO.Path.Combine("ui", System.Reflection.Assembly.GetEntryAssembly().GetName().Name);
            using (Tools.CrashDump.EnableCrashDumps())
            using (var loggingScope = new LoggingScope(path))
            using (var app = new App())
            {
                app.Initialize(args);
                app.Run();
            }
        }
    }
}

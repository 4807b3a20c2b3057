/*
 * Defines the process entry point. Crash dumps and a logging scope under "ui" and the entry
 * assembly name are enabled for the whole lifetime of the WPF application. Both are disposed once
 * Run returns.
 */
using System;
using System.IO;
using System.Reflection;
using JalviBex.Logging;
using JalviBex.Tools;

namespace JalviBex.About
{
    [Obfuscation(ApplyToMembers = true, Exclude = true)]
    public static class Startup
    {
        /// <summary>
        /// WPF requires the UI thread to be single-threaded apartment.
        /// </summary>
        [STAThread]
        public static void Main(string[] args)
        {
            using (CrashDump.EnableCrashDumps())
            using (new LoggingScope(Path.Combine("ui", Assembly.GetEntryAssembly().GetName().Name)))
            {
                var app = new App();
                app.InitializeComponent();
                app.Run();
            }
        }
    }
}

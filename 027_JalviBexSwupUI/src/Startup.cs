/*
 * Entry point that runs the WPF app inside a crash-dump scope and a logging scope, both disposed
 * when the app ends. A failure at start caused by unreachable settings storage is logged and ends
 * the process normally; any other exception propagates.
 */
using JalviBex.Api;
using JalviBex.Logging;
using JalviBex.Tools;
using NLog;
using System;
using System.IO;
using System.Reflection;

namespace JalviBex.SwupUI
{
    public static class Startup
    {
        [STAThread]
        public static void Main(string[] args)
        {
            RunApp();
        }

        private static void RunApp()
        {
            using (CrashDump.EnableCrashDumps())
            {
                // The log scope is named with Path.Combine, giving "ui\" followed by the entry
                // assembly's name.
                using (new LoggingScope(Path.Combine("ui", Assembly.GetEntryAssembly().GetName().Name)))
                {
                    Logger logger = LogManager.GetCurrentClassLogger();
                    try
                    {
                        var app = new App();
                        app.InitializeComponent();
                        app.Run();
                    }
                    catch (Exception ex) when (ex.GetBaseException() is SettingStorageUnreachableException)
                    {
                        // Only exceptions whose innermost cause is
                        // SettingStorageUnreachableException reach this handler, so any other
                        // exception still escapes Main.
                        logger.Error(ex, "Failed to start app");
                        return;
                    }
                }
            }
        }

    }
}

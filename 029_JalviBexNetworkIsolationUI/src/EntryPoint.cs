/*
 * Process entry point: it turns on crash dumps and a logging scope under a "ui" path named after
 * the assembly, runs the WPF app, and unwinds them in reverse order.
 */
using System.IO;
using System.Reflection;

using JalviBex.Logging;
using JalviBex.Tools;

namespace JalviBex.NetworkIsolationUI {
    public static class EntryPoint {
        [System.STAThread]
        public static int Main(string[] args) {
            using (CrashDump.EnableCrashDumps())
            using (new LoggingScope(Path.Combine("ui", Assembly.GetEntryAssembly().GetName().Name)))
            using (App app = new App()) {
                app.InitializeComponent();
                return app.Run();
            }
        }
    }
}

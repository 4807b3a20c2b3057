/*
 * Process entry point: runs the WPF App on an STA thread inside crash-dump and logging scopes, and
 * the using blocks dispose the app, then logging, then crash dumps.
 */
using JalviBex.Logging;
using JalviBex.Tools.OneClient.ConnectionChecker;
using System.IO;
using System.Reflection;

namespace JalviBex.Tools.OneClient.ConnectionChecker
{
    class EntryPoint
    {
        [System.STAThreadAttribute()]
        public static void Main(string[] args)
        {
            using (JalviBex.Tools.CrashDump.EnableCrashDumps())
            using (new LoggingScope(Path.Combine("ui", Assembly.GetEntryAssembly().GetName().Name)))
            using (var app = new JalviBex.Tools.OneClient.ConnectionChecker.App())
            {
                app.Run();
            }
        }
    }
}

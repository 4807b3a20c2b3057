/*
 * Starts the WPF application with crash dumps on and a logging scope that lasts as long as it
 * runs.
 */
using System.IO;
using System.Reflection;
using JalviBex.Logging;
using JalviBex.Tools;

namespace JalviBex.EmailScanningSettings.UI
{
    internal class EntryPoint
    {
        /// <summary>
        /// WPF needs its UI thread to run in a single-threaded apartment.
        /// </summary>
        [System.STAThread]
        public static void Main(string[] args)
        {
            CrashDump.EnableCrashDumps();
            using (new LoggingScope(Path.Combine("ui", Assembly.GetEntryAssembly().GetName().Name)))
            using (App app = new App())
            {
                app.Run();
            }
        }
    }
}

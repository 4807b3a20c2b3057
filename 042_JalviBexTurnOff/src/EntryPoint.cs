using System;
using System.Reflection;
using JalviBex.Api;
using JalviBex.Logging;
using JalviBex.Tools;
using JalviBex.TurnOff.Models;
using NLog;

namespace JalviBex.TurnOff
{
    static class EntryPoint
    {
        private static readonly Logger _logger = LogManager.GetCurrentClassLogger();

        [STAThread]
        static int Main(string[] args)
        {
            string assemblyName = Assembly.GetEntryAssembly().GetName().Name;
            // Crash dumps and logging enclose everything below them, so they are released last.
            using (CrashDump.EnableCrashDumps())
            using (new LoggingScope(System.IO.Path.Combine("ui", assemblyName)))
            {
                Action action = new ProgramOptions(args).Action;
                // Returns exit code 1 without showing a window when the arguments name no feature.
                if (action == Action.Undefined || action == Action.Invalid)
                {
                    _logger.Error($"No feature to turn off: {action}");
                    return 1;
                }

                // The settings outlive the dialog: the AV progress window reads them after it closes.
                using (var cosmos = new CosmosApi(CosmosScope.System, assemblyName))
                using (var model = new TurnOffModel(cosmos, action))
                {
                    var app = new App();
                    app.InitializeComponent();
                    // Run returns only after the window closes, and the model and settings
                    // connection are disposed after that.
                    return app.Run(new Views.MainWindow(model));
                }
            }
        }
    }
}

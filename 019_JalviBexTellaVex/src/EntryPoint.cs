/*
 * Runs the consent program inside crash-dump and logging scopes, and lets only the first instance
 * start the WPF app. A later instance asks the running one to activate its window and exits with
 * Busy. Once the app's message loop ends normally, the exit code reports the decision stored in
 * Consent.Approved: Success if approved, Cancelled otherwise. A nonzero App.Run result is returned
 * unchanged.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using JalviBex.Logging;
using JalviBex.TellaVex.Model;
using JalviBex.Tools;

using NLog;

namespace JalviBex.TellaVex
{
    static class EntryPoint
    {
        enum ExitCode
        {
            Success = 0,
            Busy = 170,
            Cancelled = 1223
        }

        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "Entry point do catch")]
        [STAThread]
        static public int Main(string[] args)
        {
            // enable NativeCrashDump
            using (CrashDump.EnableCrashDumps())
            {
                // instance configuration file
                using (new LoggingScope("ui\\TellaVex"))
                {
                    // try run the GUI
                    Logger l = LogManager.GetCurrentClassLogger();

                    const string uniqueAppGuid = "4610F80A546A4A7AB7E913567ABC6DD6";
                    // The guard is disposed before the consent check, so the single-instance claim
                    // is released as soon as the window loop returns.
                    using (SingleInstanceGuard singleInstance = new SingleInstanceGuard(uniqueAppGuid))
                    {
                        if (!singleInstance.IsFirstInstance)
                        {
                            // A instance is already open
                            l.Info("An instance was already open.");

                            // Send activation request to the other original instance
                            singleInstance.SendActivateRequest();
                            return (int)ExitCode.Busy;
                        }
                        App app = new App();
                        app.InitializeComponent();

                        // When activation request is received activate the main-window
                        singleInstance.Activated += app.ActivateMainWindow;

                        int result = app.Run();
                        if (result != (int)ExitCode.Success)
                        {
                            l.Warn($"App.Run() returned: {result}");
                            return result;
                        }
                    }

                    // In the code here, Consent.Approved is set only by the Allow command, so
                    // closing the window any other way yields Cancelled.
                    if (!Consent.Approved)
                    {
                        l.Info("User denied remote collect.");
                        return (int)ExitCode.Cancelled;
                    }
                    l.Info("User approved remote collect.");
                    return (int)ExitCode.Success;
                }
            }
        } // Main
    } // class EntryPoint
} // namespace JalviBex.TellaVex

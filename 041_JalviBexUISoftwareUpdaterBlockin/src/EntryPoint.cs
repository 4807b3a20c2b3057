/*
 * Starts the UI in a fixed order: crash dumps first, then a log scope under "ui" named after the
 * assembly, then a single-instance guard, then the notification-policy check, and only then the
 * WPF App. Each early exit returns its own ExitCode; otherwise the value from app.Run() becomes
 * the process exit code.
 */
using System;
using System.IO;
using System.Reflection;
using JalviBex.Tools;
using JalviBex.Logging;
using JalviBex.Api;

namespace JalviBex.UI.SoftwareUpdater.BlockingProcesses {
  static class EntryPoint {
    [STAThread]
    public static int Main(string[] e) {
      using (var crash = CrashDump.EnableCrashDumps()) {
        using(var loggingScope = new LoggingScope(Path.Combine("ui", Assembly.GetEntryAssembly().GetName().Name))) { 
          var logger = NLog.LogManager.GetCurrentClassLogger();

          using(var guard = new SingleInstanceGuard(@"5A1E60442D984AB8A24B8D3E7B5F146B")) {
            if(!guard.IsFirstInstance) {
              logger.Info("An instance was already open.");
              // A second launch asks the running instance to activate its window
              // (App.ActivateMainWindow, hooked up below) and then exits.
              guard.SendActivateRequest();
              return (int)ExitCode.AlreadyOpened;
            }

            // Check if user has permissions to see window.
            if(canUserSeeWindow() == false) {
              logger.Info("User cannot see the window due to notification policy");
              return (int)ExitCode.UserCannotSeeWindowDueToNotificationPolicy;
            }

            var app = new App();
            app.InitializeComponent();
            guard.Activated += app.ActivateMainWindow;
            var result = app.Run();
            logger.Info($"App.Run() returned: {result}");
            return result;
          }
        }
      }
    }

    static bool canUserSeeWindow() {
      using(CosmosApi cosmos = new CosmosApi(CosmosScope.System, "SwupBlockingProcessUI")) {
        // A missing setting counts as "all_users". "admin_users" shows the window only to
        // administrators, so for a non-admin it returns false. Any other value hides the window.
        var notificationsSecurityPolicy = cosmos.GetValue<string>(Constants.Cosmos.NotificationsSecurityPolicy, "all_users");
        if(notificationsSecurityPolicy == "all_users") {
          return true;
        }

        if(notificationsSecurityPolicy == "admin_users" && GroupMembership.IsAdministrator()) {
          return true;
        }
      }

      return false;
    }
  }
}

/*
 * Derived flags: a reboot is required only when one is pending and working on is not allowed, and
 * the agent counts as busy unless its operation reads "no_operation".
 */
namespace JalviBex.SwupUI
{
    static class SwupMiscSettingsExtensions
    {
        public static bool IsRebootRequired(this ISwupMiscSettings swupMiscSettings) => swupMiscSettings.IsRebootPending && !swupMiscSettings.WorkIfRebootRequested;

        public static bool IsSwupEngineBusy(this ISwupMiscSettings swupMiscSettings) => swupMiscSettings.CurrentOperation != "no_operation";
    }
}

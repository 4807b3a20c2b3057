/*
 * Operating-system actions for the UI: the administrator status, read once when the object is
 * built, and an elevated reboot request. The reboot result comes back through a callback, and a
 * non-zero exit code is reported through the IErrorReporter.
 */
using JalviBex.SwupUI.Helpers;
using JalviBex.Tools;
using System;
using System.IO;

namespace JalviBex.SwupUI
{
    class OperatingSystemServices : IOperatingSystemServices
    {
        private const int SuccessExitCode = 0;

        private readonly IErrorReporter _errorReporter;

        private bool _isAdministrator;

        public OperatingSystemServices(IErrorReporter errorReporter)
        {
            _errorReporter = errorReporter;
            // The check runs once here, so IsAdministrator does not reflect later changes to group
            // membership.
            _isAdministrator = GroupMembership.IsAdministrator();
        }

        public void RequestReboot()
        {
            var shutdownExePath = Path.Combine(Environment.SystemDirectory, "shutdown.exe");
            // shutdown.exe flags: /r restarts, /f forces running applications to close, /t 0 gives
            // no delay.
            ProcessHelper.StartElevated(shutdownExePath, "/r /f /t 0", OnRebootCommandExited, true);
        }

        public bool IsAdministrator => _isAdministrator;

        private void OnRebootCommandExited(int exitCode)
        {
            // Any exit code other than 0 is reported, for example code 5 as the localised failure
            // message followed by a new line, the localised label and "5".
            if (exitCode != SuccessExitCode)
            {
                var errorMessage = ResourcesHelper.LoadString("SwupUI.ErrorMessage_RebootRequestFailed");
                var errorText = $"{errorMessage}\n{ResourcesHelper.LoadString("SwupUI.ErrorCodeLabel")} {exitCode}";
                _errorReporter.ReportError(errorText);
            }
        }
    }
}

/*
 * Collapses the detailed status values reported for an update into coarse stages that drive the
 * status flags and display.
 */
using JalviBex.SwupUI.Model;

namespace JalviBex.SwupUI.Helpers
{
    internal static class UpdateStatusExtensions
    {
        public static UpdateStage ToUpdateStage(this UpdateStatusValue statusValue)
        {
            switch (statusValue)
            {
                // Installs that will resume after a reboot still count as queued.
                case UpdateStatusValue.InstallationRequested:
                case UpdateStatusValue.InstallationWillContinueAfterReboot:
                    return UpdateStage.InQueue;
                case UpdateStatusValue.InstallationExecuting:
                case UpdateStatusValue.FileDownloading:
                case UpdateStatusValue.FileDownloadCompleted:
                // Waiting for user action counts as in progress, not as an error.
                case UpdateStatusValue.PendingUserAction:
                    return UpdateStage.InProgress;
                case UpdateStatusValue.InstallationFailed:
                case UpdateStatusValue.InstallationCanceled:
                case UpdateStatusValue.FileDownloadFailed:
                case UpdateStatusValue.FileManualDownloadRequired:
                case UpdateStatusValue.FileValidationFailed:
                case UpdateStatusValue.FileIsMissing:
                case UpdateStatusValue.InstallationHungUp:
                    return UpdateStage.Error;
                // Completion that still needs a reboot already counts as success.
                case UpdateStatusValue.InstallationCompletedPendingReboot:
                case UpdateStatusValue.InstallationCompleted:
                    return UpdateStage.Succeeded;
                // Unknown, InstallationExcluded and any unlisted value all map to None.
                case UpdateStatusValue.Unknown:
                default:
                    return UpdateStage.None;
            }
        }
    }
}

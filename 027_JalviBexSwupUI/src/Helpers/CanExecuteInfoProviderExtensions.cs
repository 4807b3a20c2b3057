/*
 * Named shortcuts over CanExecuteInfoProvider, each fixing the availability flag and the resource
 * id of its reason, plus a mapping from an update's download method string to one of these
 * shortcuts. Only Available passes true with a null id, so it is the only result here whose Reason
 * is null; every other result is unavailable and carries the common header followed by its own
 * reason text.
 */
using JalviBex.SwupUI.Model;

namespace JalviBex.SwupUI.Helpers
{
    internal static class CanExecuteInfoProviderExtensions
    {
        public static CanExecuteInfo Available(this CanExecuteInfoProvider provider)
        {
            return provider.GetCanExecuteInfo(true, null);
        }

        public static CanExecuteInfo NoAdminRights(this CanExecuteInfoProvider provider)
        {
            return provider.GetCanExecuteInfo(false, "SwupUI.UnavailabilityReason_NoAdminRights");
        }

        public static CanExecuteInfo SwupIsBusy(this CanExecuteInfoProvider provider)
        {
            return provider.GetCanExecuteInfo(false, "SwupUI.SwupAgentIsBusyText1");
        }

        public static CanExecuteInfo NothingIsSelected(this CanExecuteInfoProvider provider)
        {
            return provider.GetCanExecuteInfo(false, "SwupUI.UnavailabilityReason_NothingIsSelected");
        }

        public static CanExecuteInfo RebootIsPending(this CanExecuteInfoProvider provider)
        {
            return provider.GetCanExecuteInfo(false, "SwupUI.UnavailabilityReason_RebootIsPending");
        }

        public static CanExecuteInfo AcquireFromVendor(this CanExecuteInfoProvider provider)
        {
            return provider.GetCanExecuteInfo(false, "SwupUI.CannotInstallReason_AcquireFromVendor");
        }

        public static CanExecuteInfo Unavailable(this CanExecuteInfoProvider provider)
        {
            return provider.GetCanExecuteInfo(false, "SwupUI.CannotInstallReason_Unavailable");
        }

        public static CanExecuteInfo AcceptEula(this CanExecuteInfoProvider provider)
        {
            return provider.GetCanExecuteInfo(false, "SwupUI.CannotInstallReason_AcceptEula");
        }

        public static CanExecuteInfo EnterCaptcha(this CanExecuteInfoProvider provider)
        {
            return provider.GetCanExecuteInfo(false, "SwupUI.CannotInstallReason_EnterCaptcha");
        }

        /// <summary>
        /// The switch compares ordinally against the DownloadMethods constants. Null, "automatic",
        /// "wsus_installation" and any unlisted text all fall through to Available, so an unknown
        /// method never blocks installation; for example "accept_eula" gives an unavailable result
        /// whose reason asks to accept the license, while "something_new" gives Available.
        /// </summary>
        public static CanExecuteInfo GetByDownloadMethod(this CanExecuteInfoProvider provider, string downloadMethod)
        {
            switch (downloadMethod)
            {
                case DownloadMethods.AcquireFromVendor:
                    // Calls the named shortcut rather than repeating the resource id, so each id
                    // is defined in one place.
                    return provider.AcquireFromVendor();
                case DownloadMethods.AcceptEula:
                    return provider.AcceptEula();
                case DownloadMethods.EnterCaptcha:
                    return provider.EnterCaptcha();
                case DownloadMethods.Unavailable:
                    return provider.Unavailable();
                case DownloadMethods.Automatic:
                case DownloadMethods.WsusInstallation:
                default:
                    return provider.Available();
            }
        }
    }
}

/*
 * Turns a download status value into display text for a WPF binding. The value's string form is
 * parsed into DownloadStatus, and each known member is mapped to its own application resource
 * string. A null value, a parse failure or an unmatched member is logged and falls back to the
 * unknown-status resource. Only one-way binding is supported.
 */
using System;
using System.Windows.Data;
using NLog;

namespace JalviBex.Settings.UI
{
    public class DownloadStatusConverter : IValueConverter
    {
        /// <summary>
        /// Shared by all instances and used only on the error and warning paths below.
        /// </summary>
        private static Logger _logger = LogManager.GetCurrentClassLogger();

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value != null)
            {
                DownloadStatus status;
                try
                {
                    // Parsing goes through ToString with case-sensitive matching, so the value may
                    // be the enum itself, its exact member name, or a numeric string; a name that
                    // differs only in case throws and lands in the catch.
                    status =
                        (DownloadStatus)Enum.Parse(typeof(DownloadStatus), value.ToString(), false);
                }
                catch (Exception ex)
                {
                    _logger.Error(ex, "Failed to parse download status as enumeration");
                    return System.Windows.Application.Current.TryFindResource("Settings.AutomaticUpdates.Downloads.Status.UnknownStatus") as string;
                }

                // Enum.Parse accepts a numeric string even when no member has that value, so "99"
                // parses without error and reaches the default branch instead of the catch.
                switch (status)
                {
                    case DownloadStatus.NotInstalled:
                        // Each lookup returns null when the resource is absent or is not a string,
                        // and the binding then receives that null.
                        return System.Windows.Application.Current.TryFindResource("Settings.AutomaticUpdates.Downloads.Status.NotInstalled") as string;
                    case DownloadStatus.Installed:
                        return System.Windows.Application.Current.TryFindResource("Settings.AutomaticUpdates.Downloads.Status.Installed") as string;
                    case DownloadStatus.WillTryAgain:
                        return System.Windows.Application.Current.TryFindResource("Settings.AutomaticUpdates.Downloads.Status.WillTryAgain") as string;
                    case DownloadStatus.Failed:
                        return System.Windows.Application.Current.TryFindResource("Settings.AutomaticUpdates.Downloads.Status.Failed") as string;
                    case DownloadStatus.Processing:
                        return System.Windows.Application.Current.TryFindResource("Settings.AutomaticUpdates.Downloads.Status.Processing") as string;
                    case DownloadStatus.Canceled:
                        return System.Windows.Application.Current.TryFindResource("Settings.AutomaticUpdates.Downloads.Status.Canceled") as string;
                    case DownloadStatus.Deleted:
                        return System.Windows.Application.Current.TryFindResource("Settings.AutomaticUpdates.Downloads.Status.Deleted") as string;
                    case DownloadStatus.WaitingRestart:
                        return System.Windows.Application.Current.TryFindResource("Settings.AutomaticUpdates.Downloads.Status.WaitingRestart") as string;
                    case DownloadStatus.Corrupted:
                        return System.Windows.Application.Current.TryFindResource("Settings.AutomaticUpdates.Downloads.Status.Corrupted") as string;
                    case DownloadStatus.NotSupported:
                        return System.Windows.Application.Current.TryFindResource("Settings.AutomaticUpdates.Downloads.Status.NotSupported") as string;
                    default:
                        _logger.Warn("DownloadStatusConverter unknown download status");
                        return System.Windows.Application.Current.TryFindResource("Settings.AutomaticUpdates.Downloads.Status.UnknownStatus") as string;
                }
            }
            else
            {
                _logger.Error("DownloadStatusConverter value parameter null");
                return System.Windows.Application.Current.TryFindResource("Settings.AutomaticUpdates.Downloads.Status.UnknownStatus") as string;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Throws so that a TwoWay or OneWayToSource binding fails at the point where it would
            // write a status back.
            throw new NotSupportedException("DownloadStatusConverter can only be used for one way conversion.");
        }
    }
}

/*
 * Turns a download status value into a localized display string for a one-way binding. The value
 * is parsed into DownloadStatus from its string form. Each known member maps to the resource key
 * ending in its own name. Null, unparseable or unmatched values all map to the UnknownStatus
 * resource and are logged.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using NLog;

namespace JalviBex.Settings.Gui.ViewModel
{
    public class DownloadStatusConverter : IValueConverter
    {
        private static Logger _logger = LogManager.GetCurrentClassLogger();

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value != null)
            {
                DownloadStatus type;
                try
                {
                    // Parsing ToString() accepts both member names and numeric strings: "Failed"
                    // and the boxed enum both parse, while a number with no defined member still
                    // parses and then reaches the default branch.
                    type = (DownloadStatus)Enum.Parse(typeof(DownloadStatus), value.ToString()); ;
                }
                catch (Exception e)
                {
                    _logger.Error(e, "Failed to parse download status as enumeration");
                    // Any parse failure, such as an empty or unrecognized name, degrades to the
                    // unknown-status text rather than throwing into the binding.
                    return Application.Current.TryFindResource("Settings.AutomaticUpdates.Downloads.Status.UnknownStatus") as string;
                }

                // TryFindResource returns null for a missing key and "as string" returns null for
                // a non-string resource, so a mapped status can still yield null.
                switch (type)
                {
                    case DownloadStatus.NotInstalled:
                        return Application.Current.TryFindResource("Settings.AutomaticUpdates.Downloads.Status.NotInstalled") as string;
                    case DownloadStatus.Installed:
                        return Application.Current.TryFindResource("Settings.AutomaticUpdates.Downloads.Status.Installed") as string;
                    case DownloadStatus.WillTryAgain:
                        return Application.Current.TryFindResource("Settings.AutomaticUpdates.Downloads.Status.WillTryAgain") as string;
                    case DownloadStatus.Failed:
                        return Application.Current.TryFindResource("Settings.AutomaticUpdates.Downloads.Status.Failed") as string;
                    case DownloadStatus.Processing:
                        return Application.Current.TryFindResource("Settings.AutomaticUpdates.Downloads.Status.Processing") as string;
                    case DownloadStatus.Canceled:
                        return Application.Current.TryFindResource("Settings.AutomaticUpdates.Downloads.Status.Canceled") as string;
                    case DownloadStatus.Deleted:
                        return Application.Current.TryFindResource("Settings.AutomaticUpdates.Downloads.Status.Deleted") as string;
                    case DownloadStatus.WaitingRestart:
                        return Application.Current.TryFindResource("Settings.AutomaticUpdates.Downloads.Status.WaitingRestart") as string;
                    case DownloadStatus.NotSupported:
                        return Application.Current.TryFindResource("Settings.AutomaticUpdates.Downloads.Status.NotSupported") as string;
                    default:
                        _logger.Warn("DownloadStatusConverter unknown download status");
                        return Application.Current.TryFindResource("Settings.AutomaticUpdates.Downloads.Status.UnknownStatus") as string;
                }
            }
            else
            {
                // Null is logged at error level and shown as unknown status.
                _logger.Error("DownloadStatusConverter value parameter null");
                return Application.Current.TryFindResource("Settings.AutomaticUpdates.Downloads.Status.UnknownStatus") as string;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Only display conversion is supported; a two-way binding would throw here.
            throw new NotSupportedException("DownloadStatusConverter can only be used for one way conversion.");
        }
    }
}

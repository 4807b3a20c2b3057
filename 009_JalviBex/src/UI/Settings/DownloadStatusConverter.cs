/*
 * A one-way WPF converter that turns a DownloadStatus, or any value whose ToString is a status
 * name or number, into a localized label from application resources. A null value, text that does
 * not parse, and a status with no case of its own all give the UnknownStatus label and are logged.
 * Each label is read with TryFindResource and cast with "as", so a missing key or a non-string
 * resource makes the result null.
 */
using JalviBex.Api;
using NLog;
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace JalviBex.UI.Settings
{
    public class DownloadStatusConverter : IValueConverter
    {
        private static NLog.Logger _logger = NLog.LogManager.GetCurrentClassLogger();

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A null value is logged as an error and shown as the unknown status instead of
            // throwing.
            if (value == null)
            {
                _logger.Error("DownloadStatusConverter value parameter null");
                return Application.Current.TryFindResource("Settings.AutomaticUpdates.Downloads.Status.UnknownStatus") as String;
            }

            DownloadStatus downloadStatus;
            try
            {
                // Enum.Parse accepts member names and numeric text. Text that matches neither,
                // such as "abc", throws and is caught below. A number with no named member, such
                // as "42", parses without error and reaches the default case.
                downloadStatus = (DownloadStatus)Enum.Parse(typeof(DownloadStatus), value.ToString());
            }
            catch (Exception e)
            {
                _logger.Error(e, "Failed to parse download status as enumeration");
                return Application.Current.TryFindResource("Settings.AutomaticUpdates.Downloads.Status.UnknownStatus") as String;
            }

            // Each case reads a resource key made of the fixed prefix plus the member name.
            switch (downloadStatus)
            {
                case DownloadStatus.NotInstalled:
                    return Application.Current.TryFindResource("Settings.AutomaticUpdates.Downloads.Status.NotInstalled") as String;

                case DownloadStatus.Installed:
                    return Application.Current.TryFindResource("Settings.AutomaticUpdates.Downloads.Status.Installed") as String;

                case DownloadStatus.WillTryAgain:
                    return Application.Current.TryFindResource("Settings.AutomaticUpdates.Downloads.Status.WillTryAgain") as String;

                case DownloadStatus.Failed:
                    return Application.Current.TryFindResource("Settings.AutomaticUpdates.Downloads.Status.Failed") as String;

                case DownloadStatus.Processing:
                    return Application.Current.TryFindResource("Settings.AutomaticUpdates.Downloads.Status.Processing") as String;

                case DownloadStatus.Canceled:
                    return Application.Current.TryFindResource("Settings.AutomaticUpdates.Downloads.Status.Canceled") as String;

                case DownloadStatus.Deleted:
                    return Application.Current.TryFindResource("Settings.AutomaticUpdates.Downloads.Status.Deleted") as String;

                case DownloadStatus.WaitingRestart:
                    return Application.Current.TryFindResource("Settings.AutomaticUpdates.Downloads.Status.WaitingRestart") as String;

                case DownloadStatus.Corrupted:
                    return Application.Current.TryFindResource("Settings.AutomaticUpdates.Downloads.Status.Corrupted") as String;

                case DownloadStatus.NotSupported:
                    return Application.Current.TryFindResource("Settings.AutomaticUpdates.Downloads.Status.NotSupported") as String;

                // This branch handles parsed values with no case above, for example a numeric
                // string outside the named members.
                default:
                    _logger.Warn("DownloadStatusConverter unknown download status");
                    return Application.Current.TryFindResource("Settings.AutomaticUpdates.Downloads.Status.UnknownStatus") as String;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Reading a label back into a status is not supported, so bindings using this
            // converter must be one-way.
            throw new NotSupportedException("DownloadStatusConverter can only be used for one way conversion.");
        }
    }
}

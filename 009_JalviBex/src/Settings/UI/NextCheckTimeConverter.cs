/*
 * Builds the update-status text for a two-value multi-binding: a long Unix timestamp of the next
 * update check and, optionally, the latest progress event. Status texts are read from application
 * resources once, in the constructor. While a suspend, check or download is under way, the status
 * text takes precedence. Otherwise the timestamp is shown through
 * UnixTimestampToFriendlyDateTimeConverter, or the suspended text is shown when the timestamp is
 * 0.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using JalviBex.Api;
using JalviBex.Wpf.Converters;

namespace JalviBex.Settings.UI
{
    class NextCheckTimeConverter : IMultiValueConverter
    {
        /// <summary>
        /// Maps fixed keys to resolved display texts; it is filled once, so resources changed after
        /// construction are not picked up.
        /// </summary>
        private Dictionary<String, String> _stringMap;
        private UnixTimestampToFriendlyDateTimeConverter _friendlyConverter;
        /// <summary>
        /// Positions of the two values in the multi-binding's array.
        /// </summary>
        private static readonly int NextCheckTimeIndex = 0;
        private static readonly int ProgressArgsIndex = 1;

        public NextCheckTimeConverter() : base()
        {
            _friendlyConverter = new UnixTimestampToFriendlyDateTimeConverter();
            _stringMap = new Dictionary<String, String>
            {
                { "Suspended", GetResourceString("Settings.AutomaticUpdates.Downloads.AUAStatus.Suspended", "Suspended..") },
                { "Checking", GetResourceString("Settings.AutomaticUpdates.Downloads.AUAStatus.Checking", "Checking..") },
                { "Downloading", GetResourceString("Settings.AutomaticUpdates.Downloads.AUAStatus.Downloading", "Downloading..") },
                { "WhenOnline", GetResourceString("Settings.AutomaticUpdates.Downloads.AUAStatus.WhenOnline", "When online..") },
                { "NextUpdateCheckSuspended", GetResourceString("Settings.AutomaticUpdates.Downloads.NextUpdateCheck.Suspended", "Suspended..") }
            };
        }

        /// <summary>
        /// Returns the resource text for the id. A missing resource, or an exception during lookup,
        /// gives the fallback with a leading "►". A resource that exists but is not a string yields
        /// null.
        /// </summary>
        private string GetResourceString(String id, String fallback)
        {
            try
            {
                object value = System.Windows.Application.Current.TryFindResource(id);
                if (value != null)
                {
                    return value as string;
                }
            }
            catch (Exception)
            {
                // Do nothing - fall back will be used
            }
            return "►" + fallback;
        }

        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            // The first value must be exactly a boxed long, so an int timestamp is rejected as
            // well; any rejected input leaves the target unset.
            if (values.Length != 2 || targetType != typeof(String)
                || values[NextCheckTimeIndex].GetType() != typeof(long))
            {
                return DependencyProperty.UnsetValue;
            }

            long nextCheckTime = (long)values[NextCheckTimeIndex];
            // The second value may be null or of another type; in that case only the timestamp is
            // shown.
            AuaProgressEventArgs args = values[ProgressArgsIndex] as AuaProgressEventArgs;

            if (args == null)
            {
                return TimeStampToFriendlyString(nextCheckTime, culture);
            }
            return Convert(nextCheckTime, args, culture);
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException("NextCheckTimeConverter can only be used for one way conversion.");
        }

        private String TimeStampToFriendlyString(long timeStamp, CultureInfo culture)
        {
            // The result is whatever the friendly converter returns, or null if that is not a
            // string.
            return _friendlyConverter.Convert(timeStamp, typeof(String), null, culture) as String;
        }

        private String Convert(long nextCheckTime, AuaProgressEventArgs args, CultureInfo culture)
        {
            AuaCommunicationStatus status = args.Status;
            String showString = "";
            switch (status)
            {
                // Suspended and Paused share one text.
                case AuaCommunicationStatus.Suspended:
                case AuaCommunicationStatus.Paused:
                    showString = _stringMap["Suspended"];
                    break;
                case AuaCommunicationStatus.Checking:
                    showString = _stringMap["Checking"];
                    break;
                // This status shows the live percentage, e.g. "Downloading.. (42%)".
                case AuaCommunicationStatus.DownloadingNotStarted:
                    int progress = args.Progress;
                    showString = _stringMap["Downloading"];
                    showString += " (" + progress.ToString() + "%)";
                    break;
                case AuaCommunicationStatus.Downloading:
                    showString = _stringMap["Downloading"];
                    // The Downloading status shows the live percentage from args.Progress.
                    showString += " (" + args.Progress.ToString() + "%)";
                    break;
                default:
                    // A timestamp of 0 is shown as the next-check suspended text instead of being
                    // formatted as a date.
                    if (nextCheckTime != 0)
                    {
                        showString = TimeStampToFriendlyString(nextCheckTime, culture);
                    }
                    else
                    {
                        showString = _stringMap["NextUpdateCheckSuspended"];
                    }
                    break;
            }
            return showString;
        }
    }
}

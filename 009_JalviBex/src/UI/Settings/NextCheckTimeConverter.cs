/*
 * Builds the "next update check" text from a two-value binding. The first value is the next check
 * time as an Int64 Unix timestamp, and the second is the latest AuaProgressEventArgs. When
 * progress information is present, its status chooses between suspended, checking and downloading
 * texts. Otherwise, and for any other status, the timestamp is shown as a friendly date, and a
 * timestamp of zero shows the suspended text. The fixed texts are resolved once, when the
 * converter is constructed.
 */
using JalviBex.Api;
using JalviBex.Wpf.Converters;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace JalviBex.UI.Settings
{
    class NextCheckTimeConverter : IMultiValueConverter
    {
        /// <summary>
        /// These are the positions of the two inputs in the binding's value array, so the
        /// MultiBinding must list them in this order.
        /// </summary>
        private const int NextCheckTimeIndex = 0;
        private const int ProgressArgsIndex = 1;

        /// <summary>
        /// Maps internal keys to display texts. It is filled once in the constructor, so resources
        /// that change later are not picked up.
        /// </summary>
        Dictionary<string, string> _stringMap;
        JalviBex.Wpf.Converters.UnixTimestampToFriendlyDateTimeConverter _friendlyConverter;
        public NextCheckTimeConverter()
        {
            this._friendlyConverter = new UnixTimestampToFriendlyDateTimeConverter();
            this._stringMap = new Dictionary<string, string>()
            {
                {"Suspended", GetResourceString("Settings.AutomaticUpdates.Downloads.AUAStatus.Suspended", "Suspended..")},
                {"Checking", GetResourceString("Settings.AutomaticUpdates.Downloads.AUAStatus.Checking", "Checking..")},
                {"Downloading", GetResourceString("Settings.AutomaticUpdates.Downloads.AUAStatus.Downloading", "Downloading..")},
                {"WhenOnline", GetResourceString("Settings.AutomaticUpdates.Downloads.AUAStatus.WhenOnline", "When online..")},
                {"NextUpdateCheckSuspended", GetResourceString("Settings.AutomaticUpdates.Downloads.NextUpdateCheck.Suspended", "Suspended..")},
            };
        }

        /// <summary>
        /// Looks up a resource and returns a "►"-prefixed fallback when the key is missing or the
        /// lookup throws.
        /// </summary>
        private static string GetResourceString(string id, string fallback)
        {
            try
            {
                var res = Application.Current.TryFindResource(id);
                // A resource that exists but is not a string is returned as null, not as the
                // fallback.
                if (res != null) return res as string;
            }
            catch (Exception)
            {
            }
            return "►" + fallback;
        }

        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {

            // The binding must supply exactly two values and ask for a string. The first value
            // must be a boxed Int64 exactly, so a boxed Int32 is rejected and gives UnsetValue.
            if (values.Length != 2 || targetType != typeof(string) || values[NextCheckTimeIndex].GetType() != typeof(Int64))
            {
                return DependencyProperty.UnsetValue;
            }

            Int64 nextCheckTime = (Int64)values[NextCheckTimeIndex];
            // A second value of any other type, or null, shows only the friendly timestamp.
            var args = values[ProgressArgsIndex] as AuaProgressEventArgs;
            if (args == null)
            {
                return TimeStampToFriendlyString(nextCheckTime, culture);
            }
            return Convert(nextCheckTime, args, culture);
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        private string TimeStampToFriendlyString(Int64 timeStamp, CultureInfo culture)
        {
            // The timestamp is formatted by the shared friendly converter, with culture passed
            // through.
            return this._friendlyConverter.Convert(timeStamp, typeof(string), null, culture) as string;
        }

        private string Convert(Int64 nextCheckTime, AuaProgressEventArgs args, CultureInfo culture)
        {
            string friendlyDateTimeString;

            // Both suspended statuses share one text, and unlisted statuses fall through to the
            // timestamp.
            switch (args.Status)
            {
                case AuaCommunicationStatus.SuspendedInternal:
                case AuaCommunicationStatus.SuspendedSystem:
                    friendlyDateTimeString = this._stringMap["Suspended"];
                    break;
                case AuaCommunicationStatus.Checking:
                    friendlyDateTimeString = this._stringMap["Checking"];
                    break;
                case AuaCommunicationStatus.DownloadingPrimary:
                    {
                        friendlyDateTimeString = this._stringMap["Downloading"];
                        // The progress is formatted with the invariant culture. For example, a
                        // progress of 42 with the fallback text gives "►Downloading.. (42%)".
                        friendlyDateTimeString = friendlyDateTimeString + " (" + args.Progress.ToString(CultureInfo.InvariantCulture) + "%)";
                        break;
                    }
                case AuaCommunicationStatus.DownloadingPrimaryFinish:
                    {
                        friendlyDateTimeString = this._stringMap["Downloading"];
                        // The finish status always shows 100 without parentheses, for example
                        // "Downloading.. 100%".
                        friendlyDateTimeString = friendlyDateTimeString + " 100%";
                        break;
                    }
                default:
                    {
                        // A next-check time of zero means no check is scheduled, so the suspended
                        // text is shown instead of a date.
                        friendlyDateTimeString = nextCheckTime != 0 ? this.TimeStampToFriendlyString(nextCheckTime, culture) :
                                                 this._stringMap["NextUpdateCheckSuspended"];
                        break;
                    }
            }

            return friendlyDateTimeString;
        }
    }
}

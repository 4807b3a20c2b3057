/*
 * Produces the "next scheduled scan" text from a ScanDateTimeParams value. A time of zero means
 * the schedule is being updated. Otherwise the Unix time is converted to local date and time and
 * shown, with the idle wait in minutes added when the scan waits for the computer to be idle.
 * Templates come from application resources, with "►"-prefixed fallbacks, and any failure inside
 * the try gives UnsetValue.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows;

namespace JalviBex.UI.Settings
{
    [ValueConversion(typeof(string), typeof(string))]
    public class ScanDateTimeConverter : IValueConverter
    {
        public static DateTime UnixTimeStampToDateTime(double unixTimeStamp)
        {
            // Unix timestamp is seconds past epoch
            var dateTime = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
            // The result is local time, like the start time the user sets. For example, 86400
            // gives 2 Jan 1970 00:00 UTC in the local zone. Out-of-range stamps throw and are caught in Convert.
            dateTime = dateTime.AddSeconds(unixTimeStamp).ToLocalTime();
            return dateTime;
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The null check is outside the try, so a null value throws to the binding engine
            // instead of becoming UnsetValue.
            if (value == null)
                throw new ArgumentNullException("value");

            try
            {                
                // Any other type throws inside the try and therefore ends as UnsetValue.
                var updateTime = value as ScanDateTimeParams;
                if (updateTime == null)
                    throw new ArgumentException("value should be an instance of ScanDateTimeParams");

                // IsUpdating is true exactly when Time is 0, so a zero time shows the updating
                // text and never the 1970 epoch.
                if (updateTime.IsUpdating)
                {
                    return Application.Current.TryFindResource("Settings.ScheduledScanning.NextRunUpdating") as String ??
                        "►Next scan: updating...";
                }

                var stampInDateTime = UnixTimeStampToDateTime(updateTime.Time);

                if (!updateTime.StartAfterIdle)
                {
                    var nextRunResource = Application.Current.TryFindResource("Settings.ScheduledScanning.NextRun") as String ??
                                          "►Next scan: {0} at {1}";
                    // "d" and "t" are the current culture's short date and short time patterns,
                    // filled into {0} and {1}. The converter's culture argument is not used.
                    return String.Format(CultureInfo.CurrentCulture,
                                       nextRunResource,
                                       stampInDateTime.ToString("d", CultureInfo.CurrentCulture),
                                       stampInDateTime.ToString("t", CultureInfo.CurrentCulture));
                }
                var nextRunIdleResource = Application.Current.TryFindResource("Settings.ScheduledScanning.NextRunIdle") as String ??
                                          "►Next scan: {0} at {1} and computer has been idle for {2} minutes";
                // The minutes are inserted as text into {2}, and an unset value leaves that place
                // empty.
                return String.Format(CultureInfo.CurrentCulture,
                                     nextRunIdleResource,
                                     stampInDateTime.ToString("d", CultureInfo.CurrentCulture),
                                     stampInDateTime.ToString("t", CultureInfo.CurrentCulture),
                                     updateTime.MinutesToWaitAfterIdle);
            }
            catch (Exception)
            {
                return DependencyProperty.UnsetValue;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }

    /// <summary>
    /// Carries the input for ScanDateTimeConverter. Time is a Unix timestamp in seconds, and zero
    /// marks an update in progress.
    /// </summary>
    public class ScanDateTimeParams
    {
        public long Time { get; set; }
        public bool StartAfterIdle { get; set; }
        public bool IsUpdating { get { return this.Time == 0; } }
        /// <summary>
        /// This is the text inserted for the idle wait, and it starts as empty.
        /// </summary>
        public string MinutesToWaitAfterIdle { get; set; } = String.Empty;
    }
}

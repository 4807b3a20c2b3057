/*
 * Shows an hour of the day as two digits in the current culture's clock style and reads it back.
 * When the culture's short time pattern contains "t", the hour is shown with "hh" (12-hour),
 * otherwise with "HH" (24-hour). ConvertBack cannot tell morning from afternoon on a 12-hour
 * clock, so it relies on IsAfternoonWith12hClock, which must be set before the value is read back.
 * Failures are logged and give UnsetValue.
 */
using NLog;
using System;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace JalviBex.UI.Settings
{
    [ValueConversion(typeof(int), typeof(string))]
    public class HourDigitConverter : IValueConverter
    {
        /// <summary>
        /// The format is read from CultureInfo.CurrentCulture on each call, not from the culture
        /// argument, so it follows the same rule as AMPMEnabledConverter.
        /// </summary>
        private static string FormatFromCulture
        {
            get
            {
                var curDateTimeFormatInfo = CultureInfo.CurrentCulture.DateTimeFormat;
                return curDateTimeFormatInfo.ShortTimePattern.Contains("t") ? "hh" : "HH";
            }
        }

        private static NLog.Logger _logger = NLog.LogManager.GetCurrentClassLogger();

        #region IAfternoonHandling implementation

        /// <summary>
        /// The caller sets this flag; when it is true, hours below 12 parsed by ConvertBack are
        /// moved into the afternoon.
        /// </summary>
        public bool IsAfternoonWith12hClock { get; set; }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value != null)
            {
                int val;
                try
                {
                    val = System.Convert.ToInt32(value, CultureInfo.CurrentCulture);
                    var format = FormatFromCulture;
                    // The hour is placed in a dummy date so the "hh"/"HH" formatting rules apply.
                    // A value outside 0–23 throws here and ends in the catch, giving UnsetValue.
                    // For example, 15 on a 12-hour culture becomes "03".
                    var dt = new DateTime(1, 1, 1, val, 0, 0);
                    var result = dt.ToString(format, CultureInfo.CurrentCulture);
                    return result;
                }
                catch (Exception e) { _logger.Warn(e); }
            }

            return DependencyProperty.UnsetValue;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value != null)
            {
                try
                {
                    // Single-digit input is padded so that "3" matches the two-digit format as
                    // "03". A value that is not a string becomes null and throws, which ends in
                    // the catch.
                    var val = (value as String).PadLeft(2, '0');
                    var format = FormatFromCulture;
                    var res = DateTime.ParseExact(val, format, CultureInfo.CurrentCulture).Hour;
                    // For example, "03" parses to hour 3, and with the afternoon flag set it is
                    // returned as 15.
                    if(IsAfternoonWith12hClock && res < 12)
                    {
                        res += 12;
                    }
                    _logger.Debug($"ConvertBack, IsAfternoonWith12hClock='{IsAfternoonWith12hClock}', {val} -> {res}");
                    return res;
                }
                catch (Exception e) { _logger.Warn(e); }
            }

            return DependencyProperty.UnsetValue;
        }
        #endregion IAfternoonHandling implementation
    }
}

/*
 * Shows an hour in 12- or 24-hour digits to match the current culture and turns typed digits back
 * into an hour. Callers set IsAfternoonWith12hClock before ConvertBack so that a 12-hour entry can
 * be moved into the afternoon. Bad input is logged and yields DependencyProperty.UnsetValue.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using NLog;

namespace JalviBex.Settings.UI
{
    [ValueConversion(typeof(int), typeof(string))]
    public class HourDigitConverter : IValueConverter
    {
        private static Logger _logger = LogManager.GetCurrentClassLogger();

        public bool IsAfternoonWith12hClock;

        private string FormatFromCulture
        {
            get
            {
                // A "t" in the short time pattern marks an AM/PM culture, so the two-digit 12-hour
                // form is used.
                if (CultureInfo.CurrentCulture.DateTimeFormat.ShortTimePattern.Contains("t"))
                {
                    return "hh";
                }
                return "HH";
            }
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value != null)
            {
                try
                {
                    int intValue = System.Convert.ToInt32(value);
                    string format = FormatFromCulture;
                    // Hours outside 0–23 make this constructor throw, and the catch turns that
                    // into UnsetValue; with "hh", 13 gives "01" and 0 gives "12".
                    DateTime newTime = new DateTime(1, 1, 1, intValue, 0, 0); // Using default year=1, month=1, day=1, sec=0
                    return newTime.ToString(format, CultureInfo.CurrentCulture);
                }
                catch (Exception x)
                {
                    _logger.Warn(x);
                }
            }
            return DependencyProperty.UnsetValue;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value != null)
            {
                try
                {
                    // Padding lets ParseExact accept a single typed digit, so "7" becomes "07"; a
                    // non-string value gives null here and ends in the catch.
                    string strValue = (value as string).PadLeft(2, '0');
                    string format = FormatFromCulture;
                    int hour = DateTime.ParseExact(strValue, format, CultureInfo.CurrentCulture).Hour;
                    // With "hh" the parsed hour is 0–11 ("12" parses as 0), so the afternoon flag
                    // turns "07" into 19 and "12" into 12.
                    if (IsAfternoonWith12hClock && hour < 12)
                    {
                        hour += 12;
                    }
                    _logger.Debug($"ConvertBack, IsAfternoonWith12hClock='{IsAfternoonWith12hClock}', {strValue} -> {hour}");
                    return hour;
                }
                catch (Exception x)
                {
                    _logger.Warn(x);
                }
            }
            return DependencyProperty.UnsetValue;
        }
    }
}

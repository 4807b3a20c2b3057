/*
 * Shows a minute as at least two digits, so 5 becomes "05", and parses typed text back to an int;
 * a null value or text that fails to parse yields DependencyProperty.UnsetValue, and the parse
 * error is logged.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using NLog;

namespace JalviBex.Settings.UI
{
    [ValueConversion(typeof(int), typeof(string))]
    public class MinuteDigitConverter : IValueConverter
    {
        private static Logger _logger = LogManager.GetCurrentClassLogger();

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value != null)
            {
                return value.ToString().PadLeft(2, '0');
            }
            return DependencyProperty.UnsetValue;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            try
            {
                // A non-string value becomes null here, which int.Parse rejects, so it also ends
                // in the catch.
                return int.Parse(value as string, culture);
            }
            catch (Exception x)
            {
                _logger.Warn(x);
            }
            return DependencyProperty.UnsetValue;
        }
    }
}

/*
 * Turns a CurfewRange of seconds and a string prefix from the converter parameter into a label of
 * the form prefix start - end.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace JalviBex.UI.Settings
{
    public class RangeToNameConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is CurfewRange range
             && parameter is string prefix)
            {
                var from = TimeSpan.FromSeconds(range.From);
                var until = TimeSpan.FromSeconds(range.Until);
                // The seconds are added to DateTime.MinValue and shown in the current culture's
                // short time format. In an English (United States) culture, 3600–7200 shows as
                // 1:00 AM - 2:00 AM, and 86400 wraps to 12:00 AM.
                return $"{prefix} {(DateTime.MinValue + from).ToShortTimeString()} - {(DateTime.MinValue + until).ToShortTimeString()}";
            }

            return DependencyProperty.UnsetValue;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return new NotImplementedException();
        }
    }
}

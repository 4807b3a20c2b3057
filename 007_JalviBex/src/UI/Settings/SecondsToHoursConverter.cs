/*
 * Converts a count of seconds to whole hours for display and back again, logging any conversion
 * failure and returning UnsetValue instead.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using NLog;

namespace JalviBex.UI.Settings
{    
    [ValueConversion(sourceType: typeof(long), targetType: typeof(long))]
    public class SecondsToHoursConverter : IValueConverter
    {
        private static readonly Logger _logger = LogManager.GetCurrentClassLogger();

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value != null)
                try
                {
                    var source = System.Convert.ToInt64(value, culture);
                    // Integer division truncates, so 5400 seconds shows as 1 hour; the result is
                    // boxed as a long.
                    return source == 0 ? 0 : source / 3600;
                }
                catch (Exception e)
                {
                    _logger.Warn(e);
                }
            return DependencyProperty.UnsetValue;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value != null)
                try
                {
                    // Multiplies back exactly, so 2 becomes 7200, and a stored 5400 shown as 1
                    // comes back as 3600.
                    return System.Convert.ToInt64(value, culture) * 3600;
                }
                catch (Exception e)
                {
                    _logger.Warn(e);
                }
            return DependencyProperty.UnsetValue;
        }
    }
}

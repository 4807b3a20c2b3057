/*
 * Converts between a minute number and its two-digit text. For example, 5 becomes "05", while text
 * already two or more characters long stays unchanged. Reading back parses the text with the
 * binding culture.
 */
using NLog;
using System;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace JalviBex.UI.Settings
{
    [ValueConversion(typeof(int), typeof(string))]
    public class MinuteDigitConverter : IValueConverter
    {
        private static NLog.Logger _logger = NLog.LogManager.GetCurrentClassLogger();

        #region IValueConverter implementation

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
                // Null or non-numeric text throws and is logged, which gives UnsetValue. No range
                // check is applied, so "75" returns 75.
                return Int32.Parse(value as string, culture);
            }
            catch (Exception e)
            {
                _logger.Warn(e);
            }
            return DependencyProperty.UnsetValue;
        }
        #endregion IValueConverter implementation
    }
}

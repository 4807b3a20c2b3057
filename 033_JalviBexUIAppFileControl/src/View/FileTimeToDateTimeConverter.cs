/*
 * Turns a Windows file time, given as any value whose text is a decimal 64-bit count, into a
 * general date-and-time string in the current culture. Null values or a target type other than
 * string give UnsetValue, so the binding falls back to its default.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace JalviBex.UI.AppFileControl.View
{
    [ValueConversion(typeof(string), typeof(string))]
    public class FileTimeToDateTimeConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null || targetType == null || targetType != typeof(string))
            {
                return DependencyProperty.UnsetValue;
            }
            var fileTime = value.ToString();
            // Empty text shows 1 January 2000 at midnight instead of a real time. Text that is not
            // a number makes Convert.ToInt64 throw a FormatException.
            return !string.IsNullOrEmpty(fileTime)
                ? DateTime.FromFileTime(System.Convert.ToInt64(fileTime, CultureInfo.InvariantCulture)).ToString("G", CultureInfo.CurrentCulture)
                : new DateTime(2000, 1, 1, 0, 0, 0).ToString("G", CultureInfo.CurrentCulture);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}

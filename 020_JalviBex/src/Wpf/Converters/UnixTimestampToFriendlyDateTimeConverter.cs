using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace JalviBex.Wpf.Converters
{
    /// <summary>
    /// Converts a Unix timestamp (seconds since 1970-01-01 UTC) to the local date and short time text
    /// ("g" format) of the culture; null or a non-numeric value gives UnsetValue.
    /// </summary>
    public class UnixTimestampToFriendlyDateTimeConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            long seconds;
            try
            {
                if (value == null)
                {
                    return DependencyProperty.UnsetValue;
                }

                seconds = System.Convert.ToInt64(value, CultureInfo.InvariantCulture);
            }
            catch (Exception ex) when (ex is FormatException || ex is InvalidCastException || ex is OverflowException)
            {
                return DependencyProperty.UnsetValue;
            }

            var localTime = DateTimeOffset.FromUnixTimeSeconds(seconds).LocalDateTime;
            return localTime.ToString("g", culture ?? CultureInfo.CurrentCulture);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}

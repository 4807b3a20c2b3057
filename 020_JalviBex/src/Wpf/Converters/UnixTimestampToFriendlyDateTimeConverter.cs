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
        private readonly string _format;

        public UnixTimestampToFriendlyDateTimeConverter() : this("g")
        {
        }

        protected UnixTimestampToFriendlyDateTimeConverter(string format)
        {
            _format = format;
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            long seconds;
            try
            {
                if (value == null)
                {
                    return DependencyProperty.UnsetValue;
                }

                // A numeric string or any convertible number is accepted. Text such as "abc", a
                // type without a conversion, or a value beyond the long range gives UnsetValue
                // instead of an exception.
                seconds = System.Convert.ToInt64(value, CultureInfo.InvariantCulture);
            }
            catch (Exception ex) when (ex is FormatException || ex is InvalidCastException || ex is OverflowException)
            {
                return DependencyProperty.UnsetValue;
            }

            // For example, 0 is 1970-01-01 00:00 UTC, shown in the machine's local zone. Seconds
            // outside the range DateTimeOffset accepts throw ArgumentOutOfRangeException, which
            // the filter above does not cover.
            var localTime = DateTimeOffset.FromUnixTimeSeconds(seconds).LocalDateTime;
            // A null culture falls back to the current culture.
            return localTime.ToString(_format, culture ?? CultureInfo.CurrentCulture);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}

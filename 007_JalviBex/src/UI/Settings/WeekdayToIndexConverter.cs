/*
 * Maps a DayOfWeek to its position in the current culture's week and back, for index-based
 * controls.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace JalviBex.UI.Settings
{
    [ValueConversion(typeof(DayOfWeek), typeof(int))]
    class WeekdayToIndexConverter : IValueConverter
    {
        /// <summary>
        /// Taken from CurrentCulture once, when the converter is constructed; the culture argument
        /// passed to Convert is not used.
        /// </summary>
        private readonly int _firstDayOfWeek = (int)CultureInfo.CurrentCulture.DateTimeFormat.FirstDayOfWeek;

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (targetType == typeof(int))
            {
                if (value?.GetType() == typeof(DayOfWeek))
                {
                    // Adding 7 keeps the value non-negative before the modulo. With Monday as the
                    // first day, Sunday (0) gives (0 − 1 + 7) % 7 = 6 and Monday gives 0. Going
                    // back, index 6 gives (6 + 1 + 7) % 7 = 0, which is Sunday.
                    return ((int)value - _firstDayOfWeek + 7) % 7;
                }
            }
            return DependencyProperty.UnsetValue;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (targetType == typeof(DayOfWeek) && Enum.IsDefined(typeof(DayOfWeek), value))
            {
                var index = ((int)value + _firstDayOfWeek + 7) % 7;
                return (DayOfWeek)index;
            }
            return DependencyProperty.UnsetValue;
        }
    }
}

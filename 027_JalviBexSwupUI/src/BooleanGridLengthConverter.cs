/*
 * Binding converter that turns a bool into a grid row or column size; it converts one way only.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace JalviBex.SwupUI
{
    [ValueConversion(typeof(bool), typeof(GridLength))]
    class BooleanGridLengthConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Any target other than GridLength, or a null value, yields null.
            if (value == null || targetType == null || targetType != typeof(GridLength))
            {
                return null;
            }

            // true gives 1*, which takes the remaining space; false gives Auto, which sizes to the
            // content.
            return (bool)value ? new GridLength(1, GridUnitType.Star) : GridLength.Auto;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}

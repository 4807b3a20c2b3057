/*
 * Converts a Uri bound in the view to text for display through its FullString extension; only
 * one-way conversion is supported.
 */
using System;
using System.Windows;
using System.Windows.Data;

namespace JalviBex.Tools.OneClient.ConnectionChecker.View
{
    class UriToStringConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Converts only when the value is a Uri and the target accepts a string; anything else
            // falls through.
            if(value is Uri uri && targetType.IsAssignableFrom(typeof(string)))
            {
                return uri.FullString();
            }

            // UnsetValue tells the WPF binding to use its fallback value instead of a converted
            // one.
            return DependencyProperty.UnsetValue;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}

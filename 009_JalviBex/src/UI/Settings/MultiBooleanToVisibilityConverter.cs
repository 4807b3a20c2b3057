using System;
using System.Linq;
using System.Windows;
using System.Windows.Data;

namespace JalviBex.UI.Settings
{
    class MultiBooleanToVisibilityConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Entries that are not bool, such as UnsetValue, are skipped. If no bool remains,
            // including for an empty array, the result is true.
            var overallResult = values.Where(v => v is bool).Cast<bool>().Aggregate(true, (x, y) => x && y);
            return overallResult ? Visibility.Visible : Visibility.Collapsed;
        }

        // No need to implement converting back on a boolean to visibility converter.
        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}

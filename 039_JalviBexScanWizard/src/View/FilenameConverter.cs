/*
 * One-way binding converter that shows a file path without its long-path prefix, optionally
 * shortened to a length given as the converter parameter.
 */
using System;
using System.Globalization;
using System.Text;
using System.Windows;
using System.Windows.Data;

namespace JalviBex.ScanWizard.View
{
    [ValueConversion(typeof(string), typeof(string))]
    class FilenameConverter : IValueConverter
    {
        private const string LongPathMarker = "\\\\?\\"; 

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null ||
                value.GetType() != typeof(string))
            {
                // Non-string input yields UnsetValue, so the binding falls back to its
                // FallbackValue or default.
                return DependencyProperty.UnsetValue;
            }

            string filename = value as string;

            if (filename.StartsWith(LongPathMarker,StringComparison.InvariantCultureIgnoreCase))
            {
                filename = filename.Substring(LongPathMarker.Length);
            }

            if (parameter != null)
            {
                // For example, parameter "40" gives a buffer with capacity 41, the extra slot
                // holding the terminating null, and the path is shortened with an ellipsis to fit.
                int pathCutLength = System.Convert.ToInt32(parameter, CultureInfo.InvariantCulture);
                var builder = new StringBuilder(pathCutLength + 1);

                // 0 flags means DOS paths
                NativeMethods.PathCompactPathExW(builder, filename, pathCutLength, 0);

                filename = builder.ToString();
            }

            return filename;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

}

/*
 * Picks one of three styles for a path string. InvalidStyle is used for null, non-string or empty
 * values. ExistStyle is used when the path names an existing file or directory, with each check
 * gated by its flag. Any other path gets NotExistStyle.
 */
using System;
using System.Globalization;
using System.IO;
using System.Windows;
using System.Windows.Data;

namespace JalviBex.UI.AppFileControl.View
{
    [ValueConversion(typeof (string), typeof (Style))]
    internal class PathExistConverter : IValueConverter
    {
        public bool CheckFiles { get; set; } = true;

        public bool CheckDirectories { get; set; } = true;

        public Style ExistStyle { get; set; }

        public Style NotExistStyle { get; set; }

        public Style InvalidStyle { get; set; }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var path = value as string;
            if (path == null)
                return InvalidStyle;

            if (string.IsNullOrEmpty(path))
                return InvalidStyle;

            // For example, "%WINDIR%\notepad.exe" is expanded to the real Windows folder before
            // the file and directory checks.
            path = Environment.ExpandEnvironmentVariables(path);

            if (CheckFiles && File.Exists(path))
                return ExistStyle;

            if (CheckDirectories && Directory.Exists(path))
                return ExistStyle;

            // With both CheckFiles and CheckDirectories false, every non-empty path ends up here.
            return NotExistStyle;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}

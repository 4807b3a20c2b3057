/*
 * Reports whether the current culture uses a 12-hour clock. Convert ignores its input and checks
 * the short time pattern for the "t" designator specifier, so en-US "h:mm tt" gives true and de-DE
 * "HH:mm" gives false.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace JalviBex.UI.Settings
{
    [ValueConversion(typeof(CultureInfo), typeof(bool))]
    public class AMPMEnabledConverter : IValueConverter
    {
        private static DateTimeFormatInfo CurrentDateTimeFormatInfo
        {
            get { return CultureInfo.CurrentCulture.DateTimeFormat; }
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return CurrentDateTimeFormatInfo.ShortTimePattern.Contains("t");
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The value must equal the culture's AM or PM designator string to give true; any
            // other value, including a non-string, gives false.
            return (CurrentDateTimeFormatInfo.AMDesignator.Equals(value) ||
                    CurrentDateTimeFormatInfo.PMDesignator.Equals(value));
        }
    }
}

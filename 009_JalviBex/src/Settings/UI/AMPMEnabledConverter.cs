/*
 * Tells a WPF binding whether the current culture writes times with an AM/PM designator: Convert
 * ignores its input and checks the short time pattern for the "t" specifier, and ConvertBack
 * reports whether a value equals the culture's AM or PM text.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Windows.Data;

namespace JalviBex.Settings.UI
{
    [ValueConversion(typeof(CultureInfo), typeof(bool))]
    public class AMPMEnabledConverter : IValueConverter
    {
        private DateTimeFormatInfo CurrentDateTimeFormatInfo
        {
            get
            {
                return CultureInfo.CurrentCulture.DateTimeFormat;
            }
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return CurrentDateTimeFormatInfo.ShortTimePattern.Contains("t");
        }
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return (CurrentDateTimeFormatInfo.AMDesignator.Equals(value) || CurrentDateTimeFormatInfo.PMDesignator.Equals(value));

        }
    }
}

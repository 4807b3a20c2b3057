namespace JalviBex.Settings.Gui
{
    using System;
    using System.Globalization;
    using System.Windows.Data;

    /// <summary>
    /// Convers the HOUR value to 12 or 24 HOUR system.
    /// </summary>
    public class HourDigitConverter : IValueConverter
    {
        /// <summary>
        /// Converts the specified value.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <param name="targetType">Type of the target.</param>
        /// <param name="parameter">The parameter.</param>
        /// <param name="culture">The culture.</param>
        /// <returns>A object.</returns>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            try
            {
                if (CultureInfo.CurrentCulture.DateTimeFormat.ShortTimePattern.Contains("H"))
                {
                    // Builds a date only to format the hour. Any value outside 0 to 23 throws and
                    // ends with an empty string.
                    return string.Format(CultureInfo.CurrentCulture, "{0:HH}", new DateTime(1, 1, 1, System.Convert.ToInt32(value), 0, 0));
                }
                else
                {
                    // The 12-hour format maps 0 to "12" and 13 to "01".
                    return string.Format(CultureInfo.CurrentCulture, "{0:hh}", new DateTime(1, 1, 1, System.Convert.ToInt32(value), 0, 0));
                }
            }
            catch (Exception)
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Converts the back.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <param name="targetType">Type of the target.</param>
        /// <param name="parameter">The parameter.</param>
        /// <param name="culture">The culture.</param>
        /// <returns>A object.</returns>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            try
            {
                if (CultureInfo.CurrentCulture.DateTimeFormat.ShortTimePattern.Contains("H"))
                {
                    return string.Format(CultureInfo.CurrentCulture, "{0:HH}", new DateTime(1, 1, 1, System.Convert.ToInt32(value), 0, 0));
                }
                else
                {
                    return string.Format(CultureInfo.CurrentCulture, "{0:hh}", new DateTime(1, 1, 1, System.Convert.ToInt32(value), 0, 0));
                }
            }
            catch (Exception)
            {
                // ConvertBack also returns formatted text, so the hour value typed by the user is
                // never parsed back here.
                return string.Empty;
            }
        }
    }
}

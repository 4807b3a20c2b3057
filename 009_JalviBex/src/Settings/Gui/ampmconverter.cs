namespace JalviBex.Settings.Gui
{
    using System;
    using System.Globalization;
    using System.Windows.Data;

    /// <summary>
    /// Converts the int value to “AM” or “PM”.
    /// </summary>
    public class AMPMConverter : IValueConverter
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
                // Any "H" in the culture's short time pattern means a 24-hour clock, so no AM/PM
                // designator is shown.
                if (CultureInfo.CurrentCulture.DateTimeFormat.ShortTimePattern.Contains("H"))
                {
                    return string.Empty;
                }
                else
                {
                    // Hours 12 to 23 map to the PM designator and 0 to 11 to the AM designator.
                    // For example, 13 gives PM.
                    int index = System.Convert.ToInt32(value);
                    if (index >= 12)
                    {
                        return CultureInfo.CurrentCulture.DateTimeFormat.PMDesignator;
                    }
                    else
                    {
                        return CultureInfo.CurrentCulture.DateTimeFormat.AMDesignator;
                    }
                }
            }
            catch (Exception)
            {
                // A value that cannot be converted shows an empty designator instead of throwing.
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
                // Mirrors Convert: it returns a designator string, not an hour.
                if (CultureInfo.CurrentCulture.DateTimeFormat.ShortTimePattern.Contains("H"))
                {
                    return string.Empty;
                }
                else
                {
                    int index = System.Convert.ToInt32(value);
                    if (index >= 12)
                    {
                        return CultureInfo.CurrentCulture.DateTimeFormat.PMDesignator;
                    }
                    else
                    {
                        return CultureInfo.CurrentCulture.DateTimeFormat.AMDesignator;
                    }
                }
            }
            catch (Exception)
            {
                return string.Empty;
            }
        }
    }
}

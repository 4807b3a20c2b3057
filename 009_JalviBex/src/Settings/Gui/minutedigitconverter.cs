namespace JalviBex.Settings.Gui
{
    using System;
    using System.Globalization;
    using System.Windows.Data;

    /// <summary>
    /// Keeps the format of Minute.
    /// </summary>
    public class MinuteDigitConverter : IValueConverter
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
            // Pads single-digit values to two characters, so 5 becomes "05" while 12 stays "12". A
            // null value throws here, since ToString is called on it directly.
            return value.ToString().PadLeft(2, '0');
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
            // Returns a padded string rather than a number, so the bound source receives text such
            // as "07".
            return value.ToString().PadLeft(2, '0');
        }
    }
}

/*
 * Turns the numeric result of the last update check into a suffix such as " - " plus the
 * successful or not-successful text from resources. Only status 4 counts as success.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace JalviBex.UI.Settings
{
    public class LastCheckStatusToStringConverter : IValueConverter
    {
        /// <summary>
        /// The value that marks a successful check, compared after the input is converted to an
        /// unsigned 16-bit number.
        /// </summary>
        uint AUALastUpdateCheckStatusOk = 4u;

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var val = System.Convert.ToUInt16(value, culture);
            if (val == AUALastUpdateCheckStatusOk)
            {
                // Appending the resource object to a string means a missing key leaves just " - "
                // rather than throwing.
                return " - " + Application.Current.TryFindResource("Settings.AutomaticUpdates.Downloads.Status.Successful") + "";
            }
            else
            {
                return " - " + Application.Current.TryFindResource("Settings.AutomaticUpdates.Downloads.Status.NotSuccessful") + "";
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException("LastCheckStatusToStringConverter can only be used for one way conversion.");
        }
    }
}

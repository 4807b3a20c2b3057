/*
 * Formats the result of the last update check as a suffix, " - " followed by the Successful or
 * NotSuccessful resource text, for one-way binding.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace JalviBex.Settings.Gui.ViewModel
{
    public class LastCheckStatusToStringConverter : IValueConverter
    {
        /// <summary>
        /// Only this status code counts as success; every other value shows as not successful.
        /// </summary>
        uint AUALastUpdateCheckStatusOk = 4;

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Convert.ToUInt16 turns null into 0, which shows as not successful; values outside
            // the UInt16 range make the conversion throw.
            if (System.Convert.ToUInt16(value) == AUALastUpdateCheckStatusOk)
            {
                // A missing resource concatenates as empty, leaving just " - ".
                return " - " + Application.Current.TryFindResource("Settings.AutomaticUpdates.Downloads.Status.Successful");
            }
            else
            {
                return " - " + Application.Current.TryFindResource("Settings.AutomaticUpdates.Downloads.Status.NotSuccessful");
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException("LastCheckStatusToStringConverter can only be used for one way conversion.");
        }
    }
}

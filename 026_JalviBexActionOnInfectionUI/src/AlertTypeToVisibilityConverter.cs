/*
 * Shows an element only when the bound AlertType's enum name equals the string ConverterParameter,
 * one way only.
 */
using System;
using System.Windows;
using System.Windows.Data;

namespace JalviBex.ActionOnInfectionUI
{
    internal class AlertTypeToVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            var alertType = value as AlertType?;
            if (alertType != null)
            {
                // The match is exact and case-sensitive: AlertType.Wts with parameter "Wts" gives
                // Visible, while "wts" gives Collapsed. Null or non-AlertType values fall through
                // to Collapsed.
                return alertType.Value.ToString() == (string)parameter ? Visibility.Visible : Visibility.Collapsed;
            }

            return Visibility.Collapsed;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}

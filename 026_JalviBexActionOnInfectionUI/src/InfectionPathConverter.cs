/*
 * Turns an empty location string into the localized system-infection text, one way only. Every
 * other value, including null, passes through unchanged.
 */
using System;
using Microsoft.Win32;
using System.Windows.Data;
using JalviBex.Latebound;
using System.Windows;

namespace JalviBex.ActionOnInfectionUI
{
    internal class InfectionPathConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // MainWindowViewModel clears Location for system objects, which produces the empty
            // case handled here.
            if ((value is string) && string.IsNullOrEmpty((string)value))
            {
                return Resources.FindResource(null, @"ActionOnInfection.ExpandedSystemInfection") as string;
            }

            return value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException("InfectionPathConverter can only be used for one way conversion.");
        }
    }
}

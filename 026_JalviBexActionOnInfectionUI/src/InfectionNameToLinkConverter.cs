/*
 * Builds a threat-description link from the bound threat name by filling a localized template, one
 * way only.
 */
using JalviBex.Latebound;
using System;
using System.Windows;
using System.Windows.Data;

namespace JalviBex.ActionOnInfectionUI
{
    internal class InfectionNameToLinkConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            var infectionName = value as string;
            if (infectionName != null)
            {
                var urlTemplate = Resources.FindResource(null, @"Product.Links.VirusDescriptions") as string;
                if (!string.IsNullOrEmpty(urlTemplate))
                {
                    // Every "%NAME%" is replaced, so template "info/%NAME%" with name "Trojan.X"
                    // gives "info/Trojan.X". If the value is not a string, or the template is
                    // missing or empty, UnsetValue lets the binding use its fallback.
                    return urlTemplate.Replace(@"%NAME%", infectionName);
                }
            }
            return DependencyProperty.UnsetValue;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException("InfectionNameToLinkConverter can only be used for one way conversion");
        }
    }
}

/*
 * WPF value converter that turns an integer severity into a localized label for one-way binding.
 * Values outside the severity enum, and None, become an empty string, while a null value or target
 * type yields null. Converting back is not supported.
 */
using JalviBex.SwupUI.Helpers;
using JalviBex.SwupUI.Model;
using System;
using System.Globalization;
using System.Windows.Data;

namespace JalviBex.SwupUI
{
    [ValueConversion(typeof(int), typeof(string))]
    public class UpdateSeverityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null || targetType == null)
            {
                return null;
            }

            // The value must be a boxed int; another boxed type such as long throws
            // InvalidCastException here.
            var severity = (int)value;

            // An integer with no matching enum member, such as 99, shows as blank instead of
            // falling into the switch.
            if (!Enum.IsDefined(typeof(UpdateSeverity), severity))
            {
                return string.Empty;
            }

            switch ((UpdateSeverity)severity)
            {
                case UpdateSeverity.Critical:
                    return ResourcesHelper.LoadString("SwupUI.Severity_Critical");
                case UpdateSeverity.Important:
                    return ResourcesHelper.LoadString("SwupUI.Severity_Important");
                case UpdateSeverity.Moderate:
                    return ResourcesHelper.LoadString("SwupUI.Severity_Moderate");
                case UpdateSeverity.Low:
                    return ResourcesHelper.LoadString("SwupUI.Severity_Low");
                case UpdateSeverity.None:
                    return string.Empty;
                default:
                    return string.Empty;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}

/*
 * One-way WPF converter that picks a style for a task parameter. It returns StyleForInvalid only
 * when the bound value is a TaskParameter whose IsValid is false.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace JalviBex.Settings.UI.ViewModel
{
    [ValueConversion(typeof(Task), typeof(Style))]
    public class IsParameterValidConverter : IValueConverter
    {
        public Style StyleForValid { get; set; }
        public Style StyleForInvalid { get; set; }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var taskParameter = value as TaskParameter;
            // Null or any other type of value gets StyleForValid.
            if (taskParameter != null && !taskParameter.IsValid)
            {
                return this.StyleForInvalid;
            }

            return this.StyleForValid;
        }

        /// <summary>
        /// Back-conversion is not supported, so bindings must be one-way.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}

/*
 * Turns a task parameter into display text. A Duration parameter holding a whole number of seconds
 * becomes a localized days/hours/minutes/seconds string; any other parameter is shown as its
 * Value. TaskParameter.Tooltip calls the static method directly. Convert serves multi-bindings
 * that supply the parameter plus a FrameworkElement whose resources provide the unit names.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace JalviBex.Settings.UI.ViewModel
{

    [ValueConversion(typeof(TaskParameter), typeof(String))]
    public class ParameterValueConverter : IMultiValueConverter
    {
        public static string ConvertValueToUserfriendlyString(TaskParameter taskParameter, LocalizationHelper localizationHelper)
        {
            // A missing parameter or helper yields an empty string instead of throwing.
            if (taskParameter == null || localizationHelper == null)
            {
                return string.Empty;
            }

            int delaySeconds;
            // Only Duration values that parse as int take this path; non-numeric text falls
            // through to the raw Value.
            if (taskParameter.ParameterType == TaskParameterType.Duration && int.TryParse(taskParameter.Value, out delaySeconds))
            {
                // Duration() makes the span positive, so -90 is shown the same as 90.
                TimeSpan timeSpan = TimeSpan.FromSeconds(delaySeconds).Duration();
                var localizedDay = localizationHelper.GetLocalization("AutomatedTasksView.Duration.Days");
                var localizedHours = localizationHelper.GetLocalization("AutomatedTasksView.Duration.Hours");
                var localizedMinutes = localizationHelper.GetLocalization("AutomatedTasksView.Duration.Minutes");
                var localizedSeconds = localizationHelper.GetLocalization("AutomatedTasksView.Duration.Seconds");

                // Zero components are left out and each part ends with a space. For example, 90061
                // seconds becomes "1 <days> 1 <hours> 1 <minutes> 1 <seconds> ", 3600 becomes "1
                // <hours> ", and 0 becomes an empty string.
                var timestamp = string.Format("{0}{1}{2}{3}",
                    timeSpan.Days > 0 ? string.Format("{0} {1} ", timeSpan.Days, localizedDay) : string.Empty,
                    timeSpan.Hours > 0 ? string.Format("{0} {1} ", timeSpan.Hours, localizedHours) : string.Empty,
                    timeSpan.Minutes > 0 ? string.Format("{0} {1} ", timeSpan.Minutes, localizedMinutes) : string.Empty,
                    timeSpan.Seconds > 0 ? string.Format("{0} {1} ", timeSpan.Seconds, localizedSeconds) : string.Empty);
                return timestamp;
            }

            return taskParameter.Value;
        }

        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            // Any number of bound values other than two produces null.
            if (values.Length != 2)
            {
                return null;
            }

            var taskParameter = values[0] as TaskParameter;
            // If the second value is not a FrameworkElement, the helper gets null and every unit
            // name resolves to null. string.Format then renders these as empty.
            var element = values[1] as FrameworkElement;

            var localizationHelper = new LocalizationHelper(element);

            return ConvertValueToUserfriendlyString(taskParameter, localizationHelper);
        }

        public object[] ConvertBack(object value, Type[] targetType, object parameter, CultureInfo culture)
        {
            // Back-conversion is not supported, so the multi-binding must be one-way.
            throw new NotSupportedException();
        }
    }
}

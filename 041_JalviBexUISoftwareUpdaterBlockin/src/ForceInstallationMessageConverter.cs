/*
 * Turns a countdown in seconds and a UI element into a localized auto-proceed message for a WPF
 * multi-binding. Convert formats the seconds as mm:ss, builds a LocalizationHelper from the second
 * bound value, and puts the time into the "{0}" slot of the localized text. Inputs that are unset
 * or wrongly shaped yield DependencyProperty.UnsetValue so the binding falls back.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using NLog;

namespace JalviBex.UI.SoftwareUpdater.BlockingProcesses
{
    public class ForceInstallationMessageConverter : IMultiValueConverter
    {
        private static Logger _logger = LogManager.GetCurrentClassLogger();

        private static string ReplaceCounterWithinString(string timeToAutoProceed, LocalizationHelper localizationHelper)
        {
            // Returns an empty string when either input is null.
            if (timeToAutoProceed == null || localizationHelper == null)
            {
                return string.Empty;
            }

            var message = localizationHelper.GetLocalization("NoPendingUpdatesDelayMessage", Constants.DelayMessage);
            // Every "{0}" occurrence is replaced, not only the first.
            return message.Replace("{0}", timeToAutoProceed);
        }

        public static string ConvertSecondsToFormat(int seconds)
        {
            var timeSpan = TimeSpan.FromSeconds(seconds);
            // mm shows only the minutes component, so 90 gives "01:30" but 3725 (1:02:05) gives
            // "02:05"; the colon must be escaped in TimeSpan custom formats.
            var formattedTime = timeSpan.ToString("mm\\:ss");
            return formattedTime;
        }

        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            // Expects exactly two values: the seconds first, the element second.
            if ((values == null) || (values.Length != 2) || values.Any(x => x == DependencyProperty.UnsetValue))
            {
                return DependencyProperty.UnsetValue;
            }

            try
            {
                // Unboxing throws InvalidCastException unless values[0] is a boxed int; that case
                // is caught below.
                var timeToAutoProceed = ConvertSecondsToFormat((int)values[0]);

                FrameworkElement content = values[1] as FrameworkElement;
                LocalizationHelper localizationHelper = new LocalizationHelper(content);

                return ReplaceCounterWithinString(timeToAutoProceed, localizationHelper);
            }
            catch (InvalidCastException e)
            {
                _logger.Debug($"Exception raised while trying to convert following value from int to date-time string format: {values[0]}. Details: {e.Message}");
            }
            catch (ArgumentNullException e)
            {
                _logger.Debug("Null reference exception raised. Details: " + e.Message);
            }

            return DependencyProperty.UnsetValue;
        }

        public object[] ConvertBack(object value, Type[] targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}

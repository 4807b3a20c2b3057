/*
 * Formats the start of the last gaming session as a sentence for display. A Unix timestamp is
 * turned into friendly text by the shared timestamp converter, and zero stands for no session.
 * Both the "None" text and the sentence template come from application resources, with
 * "►"-prefixed fallbacks when a key is missing.
 */
using JalviBex.Wpf.Converters;
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace JalviBex.UI.Settings
{
    class GamingModeTimeConverter : IValueConverter
    {
        JalviBex.Wpf.Converters.UnixTimestampToFriendlyDateTimeConverter _friendlyConverter;
        public GamingModeTimeConverter()
        {
            this._friendlyConverter = new UnixTimestampToFriendlyDateTimeConverter();
        }
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A null value gives UnsetValue, so the binding falls back to its FallbackValue or
            // default.
            if (value == null) return DependencyProperty.UnsetValue;

            // The value is read as a number only to test for zero. The friendly converter below
            // still receives the original object.
            var i64 = System.Convert.ToInt64(value, culture);
            string t;
            if (i64 != 0)
            {
                t = this._friendlyConverter.Convert(value, typeof(string), null, culture) as string;
            }
            else
            {
                t = Application.Current.TryFindResource("Settings.GamingMode.LastSession.None") as string
                    ?? "►None detected yet";
            }
            var fmt = Application.Current.TryFindResource("Settings.GamingMode.LastSession.Description") as string
                ?? "►Last gaming session started: {0}";

            // The template's {0} receives either the friendly time or the "None" text.
            return string.Format(culture, fmt, t);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}

/*
 * One-way converter that picks one of three configured values from a string: NullValue for null
 * input, TrueValue for an empty string and FalseValue for any other string. It returns
 * DependencyProperty.UnsetValue when nothing fits.
 */
using System;
using System.Windows;
using System.Windows.Data;

namespace JalviBex.UI.Settings.ViewModel
{
    public class StringConverter : IValueConverter
    {
        public Object TrueValue { get; set; }
        public Object FalseValue { get; set; }
        public Object NullValue { get; set; }

        public Object Convert(Object value, Type targetType, Object parameter, System.Globalization.CultureInfo culture)
        {
            // Applies only when NullValue is configured; otherwise a null value falls to the
            // non-string branch below.
            if (NullValue != null && value == null)
            {
                return NullValue;
            }

            string text = value as String;

            if (text == null)
            {
                return DependencyProperty.UnsetValue;
            }
            else if (text.Length == 0)
            {
                // The configured value must match the target type exactly, or the target must be
                // object; e.g. a bool TrueValue is returned for "" into a bool target but gives
                // UnsetValue into a string target.
                if (TrueValue != null && (targetType == TrueValue.GetType() || targetType == typeof(Object)))
                {
                    return TrueValue;
                }
            }
            else
            {
                if (FalseValue != null && (targetType == FalseValue.GetType() || targetType == typeof(Object)))
                {
                    return FalseValue;
                }
            }

            return DependencyProperty.UnsetValue;
        }

        public Object ConvertBack(Object value, Type targetType, Object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}

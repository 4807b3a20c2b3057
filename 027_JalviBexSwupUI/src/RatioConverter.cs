/*
 * XAML converter, also usable as a markup extension, that multiplies a bound number by a factor
 * given as the converter parameter and returns the product as text.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Markup;

namespace JalviBex.SwupUI
{
    [ValueConversion(typeof(string), typeof(string))]
    public class RatioConverter : MarkupExtension, IValueConverter
    {
        private static RatioConverter _instance;

        public RatioConverter() { }

        /// <summary>
        /// The value is parsed with the current culture, while the parameter always uses the
        /// invariant culture, so "0.5" works everywhere; a value of 200 with parameter "0.5" gives
        /// "100".
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) =>
            (System.Convert.ToDouble(value) * System.Convert.ToDouble(parameter, CultureInfo.InvariantCulture)).ToString("G0", CultureInfo.InvariantCulture);

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => throw new NotSupportedException();

        /// <summary>
        /// Every XAML use of the markup extension receives the same lazily created instance.
        /// </summary>
        public override object ProvideValue(IServiceProvider serviceProvider) => _instance ?? (_instance = new RatioConverter());
    }
}

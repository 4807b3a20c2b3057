using System;
using System.Collections;
using System.Windows;
using System.Windows.Data;
using System.Windows.Markup;

namespace JalviBex.UI.Main.Corporate
{
    /// <summary>
    /// IValueConverter to map value to an other one based on an internal map dictionary
    /// </summary>
    [ContentProperty("Map")]
    public class MapConverter : IValueConverter
    {
        /// <summary>
        /// The dictionary containing the key-value mapping.
        /// </summary>
        /// <value>
        /// The hashtable containing the key-value mapping.
        /// </value>
        public Hashtable Map { get; set; } = new Hashtable();

        /// <summary>
        /// Return DefaultValue when the key is not found in the dictionary. If set to DependencyProperty.UnsetValue
        /// the default value is passed in converter.
        /// </summary>
        /// <value>
        /// The default is DependencyProperty.UnsetValue.
        /// </value>
        public object DefaultValue { get; set; } = DependencyProperty.UnsetValue;

        /// <summary>
        /// Passed a key value that is found in the dictionary. Return NullValue when value is null.
        /// If Not set and a value is null, the return value is the default value. 
        /// </summary>
        /// <value>
        /// The default value passed is in value is null.  
        /// The default is null.
        /// </value>
        public object NullValue { get; set; }

        #region IValueConverter Members

        /// <summary>
        /// Converts the value according to the dictionary
        /// </summary>
        /// <param name="value">The object the key-value is taken from</param>
        /// <param name="targetType">The type of the desired value</param>
        /// <param name="parameter">An opionally set parameter for the converters parent</param>
        /// <param name="culture">The current culture in which the operation is performed</param>
        /// <returns>
        ///   <returns>the value as it is in dictionary for value as key</returns>
        /// </returns>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Hashtable does not accept a null key, so null is answered here before any lookup.
            if (value == null)
            {
                return NullValue;
            }

            // Lookup uses Equals and GetHashCode, so the key type must match the bound value. For
            // example, a bound enum value does not match a key written as a string in XAML, and
            // DefaultValue is returned instead.
            if (Map.Contains(value))
            {
                return Map[value];
            }

            // DependencyProperty.UnsetValue tells the binding that no value was produced, so it
            // uses its FallbackValue if one is set, or else the target's default.
            return DefaultValue;
        }

        /// <summary>
        /// Back conversion is not supported.
        /// </summary>
        /// <param name="value">The object the key-value is taken from</param>
        /// <param name="targetType">The type of the desired value</param>
        /// <param name="parameter">An opionally set parameter for the converters parent</param>
        /// <param name="culture">The current culture in which the operation is performed</param>
        /// <returns>Always throws.</returns>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The converter works one way only, so it must not be used in a TwoWay binding.
            throw new NotImplementedException();
        }

        #endregion
    }
}

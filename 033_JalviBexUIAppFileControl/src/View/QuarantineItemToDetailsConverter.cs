/*
 * Builds a localized detail line for a quarantine item. An item with no file name gets the
 * system-infection label followed by its malware name; any other item gets the location label
 * followed by its file path. Null values and non-string targets give UnsetValue.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using JalviBex.Api;

namespace JalviBex.UI.AppFileControl.View
{
    [ValueConversion(typeof(QuarantineItem), typeof(string))]
    class QuarantineItemToDetailsConverter : IValueConverter
    {
        /// <summary>
        /// Each converter instance creates its own loader when it is constructed.
        /// </summary>
        private readonly IResourceLoader _resourceLoader = new ResourceLoader();
        
        object IValueConverter.Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null || targetType == null || targetType != typeof(string))
            {
                return DependencyProperty.UnsetValue;
            }
            // A value that is not a QuarantineItem makes this cast throw an InvalidCastException.
            var item = (QuarantineItem) value;

            // The check uses FileName but shows FilePath in the other branch, so an item with a
            // name and an empty path still gets the location label.
            if (string.IsNullOrEmpty(item.FileName))
            {
                return _resourceLoader.LoadString("AppFileControl.QuarantinedTab.Details.SystemInfection") + " " + item.MalwareName;
            }
            else
            {
                return _resourceLoader.LoadString("AppFileControl.QuarantinedTab.Details.Location") + " " + item.FilePath;
            }
        }

        object IValueConverter.ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}

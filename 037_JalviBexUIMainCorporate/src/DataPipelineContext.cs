using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using JalviBex.UI.Main.Corporate.ViewModel;
using Newtonsoft.Json;

namespace JalviBex.UI.Main.Corporate
{
    /// <summary>
    /// Just a triggering element - a way to get <see cref="ProductStatus"/>.
    /// </summary>
    public class DataPipelineContext
    {
        /// <summary>
        /// ProductStatus holder.
        /// </summary>
        [JsonProperty("main_status")]
        public ProductStatus MainStatus { get; set; }
    }

    /// <summary>
    /// Updates the relevant part of XAML when <see cref="ProductStatus"/> changes.
    /// </summary>
    public class StatusToDataPipelineContextConverter : IValueConverter
    {
        /// <summary>
        /// Setting the dependent DataPipelineContext instance to have the new value.
        /// </summary>
        /// <param name="value">New <see cref="ProductStatus"/>.</param>
        /// <param name="targetType">Not in use.</param>
        /// <param name="parameter">Not in use.</param>
        /// <param name="culture">Not in use.</param>
        /// <returns>Desired out object.</returns>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Each status change produces a new object, so the bound target always gets a fresh
            // reference. Any non-status value, including null, gives null.
            if (value is ProductStatus status)
            {
                return new DataPipelineContext
                {
                    MainStatus = status
                };
            }
            return null;
        }

        /// <summary>
        /// Not in use.
        /// </summary>
        /// <param name="value">Not in use.</param>
        /// <param name="targetType">Not in use.</param>
        /// <param name="parameter">Not in use.</param>
        /// <param name="culture">Not in use.</param>
        /// <returns>Not in use.</returns>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // One way only, like MapConverter.
            throw new NotImplementedException();
        }
    }
}

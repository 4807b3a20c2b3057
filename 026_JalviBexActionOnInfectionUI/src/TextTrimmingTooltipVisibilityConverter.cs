/*
 * WPF binding converter that shows a tooltip only when a TextBlock's text does not fit, by laying
 * the text out in the block's own font and width and comparing the result with the block's size.
 */
using System;
using System.Globalization;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;

namespace JalviBex.ActionOnInfectionUI
{
    [ValueConversion(typeof(bool), typeof(Visibility))]
    internal class TextTrimmingTooltipVisibilityConverter : IValueConverter
    {
        /// <summary>
        ///     Calculates if ToolTip is needed
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Binding anything other than a TextBlock hides the tooltip.
            if (!(value is TextBlock textBlock))
            {
                return Visibility.Collapsed;
            }

            var typeface = new Typeface(textBlock.FontFamily, textBlock.FontStyle, textBlock.FontWeight,
                textBlock.FontStretch);
            var dpi = VisualTreeHelper.GetDpi(textBlock);
            var formattedText = new FormattedText(textBlock.Text, Thread.CurrentThread.CurrentCulture,
                textBlock.FlowDirection, typeface, textBlock.FontSize, textBlock.Foreground, dpi.PixelsPerDip)
            {
                MaxTextWidth = textBlock.ActualWidth
            };
            // Text is cut if the wrapped text is taller than the block, or if its widest
            // unbreakable run is wider than the block, e.g. a 300-pixel word in a 200-pixel block.
            var resizeNeeded = formattedText.Height > textBlock.ActualHeight ||
                               formattedText.MinWidth > formattedText.MaxTextWidth;
            return resizeNeeded
                ? Visibility.Visible
                : Visibility.Collapsed;
        }

        /// <summary>
        /// Only one-way bindings are supported.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) =>
            throw new NotImplementedException();
    }
}

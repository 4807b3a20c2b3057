/*
 * Draws each tick's value as a text label along a slider tick bar, spaced evenly over the width
 * left after ReservedSpace, in the window foreground brush or light gray when disabled.
 */
using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace JalviBex.Styles
{
    public class TickNumber : TickBar
    {
        static TickNumber()
        {

            // Lets a theme style keyed on the TickNumber type apply instead of the TickBar style.
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(TickNumber),
                new FrameworkPropertyMetadata(typeof(TickNumber)));
        }

        protected override void OnRender(DrawingContext dc)
        {
            if (dc == null)
            {
                throw new ArgumentNullException("dc");
            }

            System.Windows.Size size = new System.Windows.Size(this.ActualWidth, this.ActualHeight);
            double range = Maximum - Minimum;
            double halfReservedSpace = ReservedSpace * 0.5;

            size.Width -= ReservedSpace;

            // Gives the pixels per TickFrequency step. With width 220, ReservedSpace 20, Minimum
            // 0, Maximum 100 and frequency 10, this is 200 * 10 / 100 = 20 px, so 11 labels sit 20
            // px apart, starting 10 px in.
            double ticking = size.Width * TickFrequency / (Maximum - Minimum);

            string tickText;
            FontFamily font = new FontFamily("Segoe UI");
            Typeface typeface = new Typeface(font, FontStyles.Normal, FontWeights.Medium, FontStretches.Normal);
            double pixelsPerDip = VisualTreeHelper.GetDpi(this).PixelsPerDip;
            SolidColorBrush textColorBrush = Application.Current.TryFindResource("Brush.Window.Foreground") as SolidColorBrush;
            if (!IsEnabled)
                textColorBrush = Brushes.LightGray;

            for (double tick = 0.0; tick * TickFrequency <= range; tick += 1.0)
            {
                // Convert.ToInt32 rounds to the nearest integer, so fractional tick values are
                // shown rounded.
                tickText = Convert.ToString(Convert.ToInt32(Minimum + TickFrequency * tick), 10);
                FormattedText tickTextElement = new FormattedText(tickText, System.Globalization.CultureInfo.CurrentUICulture, FlowDirection.LeftToRight, typeface, 12, textColorBrush, pixelsPerDip);
                // Subtracting half the text width centers each label on its tick; every label is
                // drawn 10 px from the top.
                dc.DrawText(tickTextElement, new System.Windows.Point(ticking * tick + halfReservedSpace - tickTextElement.Width / 2, 10));
            }

            base.OnRender(dc);
        }
    }
}

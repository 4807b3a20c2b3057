using System;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace JalviBex.Wpf.Controls
{
    /// <summary>
    /// Popup extend with new properties
    /// </summary>
    public class Popup : System.Windows.Controls.Primitives.Popup
    {
        /// <summary>
        /// Property <see cref="PlacementPosition" />
        /// </summary>
        public static DependencyProperty PlacementPositionProperty;

        /// <summary>
        /// Registers the <see cref="PlacementPosition"/> dependency property.
        /// </summary>
        static void RegisterPlacementPositionDependencyProperty()
        {
            // PlacementPosition defaults to Top. It affects arrange and render, so changing it
            // lays out and redraws the popup again.
            PlacementPositionProperty = DependencyProperty.Register(
                "PlacementPosition", 
                typeof(PlacementPosition), 
                typeof(Popup),
                new FrameworkPropertyMetadata(
                    PlacementPosition.Top,
                    FrameworkPropertyMetadataOptions.AffectsArrange | FrameworkPropertyMetadataOptions.AffectsRender));
        }

        /// <summary>
        /// Creates and registers all specific dependency properties and related options.
        /// </summary>
        static Popup()
        {
            // The property must be registered before the coercion below can read or depend on it.
            RegisterPlacementPositionDependencyProperty();
            // Coercion swaps any callback assigned to a Popup of this type for that instance's own
            // handler. The placement logic below therefore always applies, whatever value is set.
            CustomPopupPlacementCallbackProperty.OverrideMetadata(
                typeof(Popup), 
                new FrameworkPropertyMetadata(null, null, CoercePopupPlacementHandlerCallback));
        }

        /// <summary>
        /// Assigns the default settings and callback to the popup.
        /// </summary>
        /// <returns><see cref="CustomPopupPlacementCallback" />.</returns>
        static object CoercePopupPlacementHandlerCallback(DependencyObject d, object basevalue)
        {
            return d is Popup control ?
                new CustomPopupPlacementCallback(control.CustomPopupPlacementHandler) :
                basevalue;
        }

        /// <summary>
        /// Creates an instance of this class.
        /// </summary>
        public Popup()
        {
            // Custom placement is required for WPF to call the placement callback at all.
            // Transparency lets the child draw non-rectangular content.
            AllowsTransparency = true;
            Placement = PlacementMode.Custom;
            CustomPopupPlacementCallback = new CustomPopupPlacementCallback(CustomPopupPlacementHandler);
        }

        /// <summary>
        /// This method describes the position where are going the popup related whit the target area.
        /// </summary>
        /// <returns><see cref="System.Windows.Controls.Primitives.CustomPopupPlacement"/> Array.</returns>
        private CustomPopupPlacement[] CustomPopupPlacementHandler(Size popupSize, Size targetSize, Point offset)
        {
            // Alignment sets the offset on both axes, then PlacementPosition overwrites the axis
            // it lies on. Example: a 100-wide target and a 40-wide popup give x = 30 for Center,
            // 60 for Right and 0 for Left; Top then sets y to minus the popup height, so the popup
            // sits just above the target.
            var placement = new CustomPopupPlacement();
            var x = 0d;
            var y = 0d;

            if (HorizontalAlignment == HorizontalAlignment.Right) { x = targetSize.Width - popupSize.Width; }
            else if (HorizontalAlignment == HorizontalAlignment.Center || HorizontalAlignment == HorizontalAlignment.Stretch)
            {
                x = (targetSize.Width - popupSize.Width) / 2;
            }

            if (VerticalAlignment == VerticalAlignment.Bottom) { y = targetSize.Height - popupSize.Height; }
            else if (VerticalAlignment == VerticalAlignment.Center || VerticalAlignment == VerticalAlignment.Stretch)
            {
                y = (targetSize.Height - popupSize.Height) / 2;
            }

            switch (PlacementPosition)
            {
                case PlacementPosition.Top:
                    y = -popupSize.Height;
                    // The primary axis tells WPF which direction to move the popup first when it
                    // would run past a screen edge.
                    placement.PrimaryAxis = PopupPrimaryAxis.Vertical;
                    break;
                case PlacementPosition.Bottom:
                    y = targetSize.Height;
                    placement.PrimaryAxis = PopupPrimaryAxis.Vertical;
                    break;
                case PlacementPosition.Left:
                    x = -popupSize.Width;
                    placement.PrimaryAxis = PopupPrimaryAxis.Horizontal;
                    break;
                case PlacementPosition.Right:
                    x = targetSize.Width;
                    placement.PrimaryAxis = PopupPrimaryAxis.Horizontal;
                    break;
            }

            placement.Point = new Point(x, y);

            // Only one candidate is offered, so WPF keeps this point or shifts it to fit on
            // screen.
            return new[] { placement };
        }

        /// <summary>
        /// Wrapping function to access to the <see cref="PlacementPositionProperty" />
        /// </summary>
        public PlacementPosition PlacementPosition
        {
            get => (PlacementPosition)GetValue(PlacementPositionProperty);
            set => SetValue(PlacementPositionProperty, value);
        }

        /// <summary>
        /// Callback over the popup openning
        /// </summary>
        /// <param name="e"> Arguments </param>
        protected override void OnOpened(EventArgs e)
        {
            // Focus moves into the child on open, so keyboard input such as Escape reaches the
            // popup without a click first.
            if (Child == null)
            {
                return;
            }
            Child.Focus();
            base.OnOpened(e);
        }

        /// <summary>
        /// To hide the popup window when it's active and the escape key is pressed.
        /// </summary>
        /// <param name="e">KeyEvent arguments to simulate what to catch.</param>
        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            // Escape closes the popup and is marked handled, so it stops routing further.
            if (e?.Key == Key.Escape)
            {
                IsOpen = false;
                e.Handled = true;
            }

            base.OnKeyDown(e);
        }
    }
}

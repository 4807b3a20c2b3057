using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace JalviBex.Wpf.Controls
{
    /// <summary>
    /// A Menu meant to be hosted in a popup. ArrowPosition is only stored here, for the template to
    /// read.
    /// </summary>
    public class PopupMenu : Menu
    {
        /// <summary>
        /// DependecyPropoerty for <see cref="ArrowPosition"/>
        /// </summary>
        public static readonly DependencyProperty ArrowPositionProperty = DependencyProperty.Register(
            nameof(ArrowPosition),
            typeof(PopupArrowPosition),
            typeof(PopupMenu),
            new FrameworkPropertyMetadata(PopupArrowPosition.None, FrameworkPropertyMetadataOptions.AffectsMeasure | FrameworkPropertyMetadataOptions.AffectsArrange));

        /// <summary>
        /// Initial static DependencyProperty's Values.
        /// </summary>
        static PopupMenu()
        {
            // Without this, the Menu style would be used instead of the PopupMenu style.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(PopupMenu), new FrameworkPropertyMetadata(typeof(PopupMenu)));
        }


        /// <summary>
        /// Wrapper to access the DependecyProperty <see cref="ArrowPositionProperty"/>
        /// </summary>
        public PopupArrowPosition ArrowPosition
        {
            get { return (PopupArrowPosition)GetValue(ArrowPositionProperty); }
            set { SetValue(ArrowPositionProperty, value); }
        }

        /// <summary>
        /// To redirect the focus to active items.
        /// </summary>
        /// <param name="e">KeyEvent arguments to simulate what to catch.</param>
        protected override void OnGotKeyboardFocus(KeyboardFocusChangedEventArgs e)
        {
            // Focus is passed on only when the menu itself got it, not a child. It goes to the
            // first visible, enabled FrameworkElement item. Data items that are not elements are
            // skipped, and if none qualify, focus stays on the menu.
            if (e?.Source == this && Items != null)
            {
                foreach (var item in Items)
                {
                    var element = item as FrameworkElement;
                    if (element != null && element.Visibility == Visibility.Visible && element.IsEnabled == true)
                    {
                        element.Focus();
                        break;
                    }
                }
            }
            base.OnGotKeyboardFocus(e);
        }
    }
}

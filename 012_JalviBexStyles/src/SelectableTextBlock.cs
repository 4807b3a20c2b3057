using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace JalviBex.Styles
{
    /// <summary>
    /// Read-only text that looks like a TextBlock but can be selected and copied.
    /// </summary>
    public class SelectableTextBlock : TextBox
    {
        static SelectableTextBlock()
        {
            // Bound one way by default: the shown values often come from get-only properties.
            TextProperty.OverrideMetadata(typeof(SelectableTextBlock),
                new FrameworkPropertyMetadata(string.Empty) { BindsTwoWayByDefault = false });
        }

        public SelectableTextBlock()
        {
            IsReadOnly = true;
            BorderThickness = new Thickness(0);
            Background = Brushes.Transparent;
        }
    }
}

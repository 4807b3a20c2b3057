using System.Windows;

namespace JalviBex.Wpf.Controls
{
    /// <summary>
    /// Base window of the product's windows that are declared with a custom root element.
    /// </summary>
    public class CustomWindow : Window
    {
        public CustomWindow()
        {
        }
    }
}

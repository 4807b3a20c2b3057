/*
 * Confirmation dialog for removing several websites, which binds to itself to display ItemCount.
 */
using System.Windows;

namespace JalviBex.WebsitesUI
{
    /// <summary>
    /// Interaction logic for RemoveItemsWindow.xaml
    /// </summary>
    public partial class RemoveItemsWindow : Window
    {
        public int ItemCount { get; private set; }

        public RemoveItemsWindow(int itemCount)
        {
            InitializeComponent();
            ItemCount = itemCount;
            DataContext = this;
        }

        /// <summary>
        /// Only OK sets DialogResult to true; closing any other way makes ShowDialog return
        /// something other than true, so the removal is skipped.
        /// </summary>
        private void Button_Ok_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
            Close();
        }
    }
}

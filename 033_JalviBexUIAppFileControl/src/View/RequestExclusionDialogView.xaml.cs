/*
 * Code-behind for the exclusion request dialog window; it only copies the path of whichever tree
 * entry the user selects into the exclusion text box.
 */
using JalviBex.UI.AppFileControl.ViewModel;
using System.Windows;
using System.Windows.Controls;


namespace JalviBex.UI.AppFileControl.View
{
    /// <summary>
    /// Interaction logic for RequestExclusionDialogView.xaml
    /// </summary>
    public sealed partial class RequestExclusionDialogView : Window
    {

        public RequestExclusionDialogView()
        {
            InitializeComponent();
        }

        private void OnSelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            var item = (FileSystemEntry)fileSystemEntriesTreeView.SelectedItem;
            // When the selection is cleared, the text box keeps its previous text.
            if (item != null)
            {
                exclusionItemTextBox.Text = item.FullPath;
            }
        }
    }
}

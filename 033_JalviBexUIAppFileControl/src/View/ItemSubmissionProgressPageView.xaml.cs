/*
 * Code-behind with no behaviour of its own: the constructor just calls InitializeComponent to
 * build the layout declared in the matching XAML.
 */
using System.Windows.Controls;

namespace JalviBex.UI.AppFileControl.View
{
    /// <summary>
    /// Interaction logic for ItemSubmissionProgressPageView.xaml
    /// </summary>
    public partial class ItemSubmissionProgressPageView : UserControl
    {
        public ItemSubmissionProgressPageView()
        {
            InitializeComponent();
        }
    }
}

/*
 * Only loads the markup-defined layout in its constructor through InitializeComponent; everything
 * else lives in the XAML and its bindings.
 */
using System.Windows.Controls;

namespace JalviBex.UI.AppFileControl.View
{
    /// <summary>
    /// Interaction logic for ItemSubmissionResultPageView.xaml
    /// </summary>
    public partial class ItemSubmissionResultPageView : UserControl
    {
        public ItemSubmissionResultPageView()
        {
            InitializeComponent();
        }
    }
}

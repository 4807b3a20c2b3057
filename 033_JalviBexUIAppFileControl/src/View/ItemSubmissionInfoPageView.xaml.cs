/*
 * Code-behind whose constructor only loads the control's XAML layout through InitializeComponent
 * and adds no logic of its own.
 */
using System.Windows.Controls;

namespace JalviBex.UI.AppFileControl.View
{
    /// <summary>
    /// Interaction logic for ItemSubmissionInfoPageView.xaml
    /// </summary>
    public partial class ItemSubmissionInfoPageView : UserControl
    {
        public ItemSubmissionInfoPageView()
        {
            InitializeComponent();
        }
    }
}

/*
 * Code-behind for the search box user control; it only loads the control's XAML-defined content.
 */
using System.Windows;
using System.Windows.Controls;

namespace JalviBex.SwupUI.View
{
    public partial class SearchBox : UserControl
    {
        #region Initialization

        public SearchBox()
        {
            InitializeComponent();
        }

        #endregion
    }
}

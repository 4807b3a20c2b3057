/*
 * Code-behind for the protected folder list; its constructor only loads the XAML layout, and all
 * other logic lives in the markup.
 */
using System.Windows;
using System.Windows.Controls;

namespace JalviBex.UI.AppFileControl.View
{
    /// <summary>
    ///     Interaction logic for ProtectedFolderListView.xaml
    /// </summary>
    public partial class ProtectedFolderListView
    {
        #region Constructor

        public ProtectedFolderListView()
        {
            InitializeComponent();
        }

        #endregion
    }
}

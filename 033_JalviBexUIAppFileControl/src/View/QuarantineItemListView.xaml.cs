/*
 * Code-behind for the quarantine data grid. Left-clicks and key presses are passed to
 * DataGridWithRowDetailsHelper, except clicks that land inside a button. When a binding target
 * updates, the third column's width is recalculated.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using JalviBex.UI.AppFileControl.ViewModel;
using JalviBex.UI.AppFileControl.Helpers;


namespace JalviBex.UI.AppFileControl.View
{
    /// <summary>
    ///     Interaction logic for QuarantineItemListView.xaml
    /// </summary>
    public partial class QuarantineItemListView
    {
        #region Constructor

        public QuarantineItemListView()
        {
            InitializeComponent();
        }

        #endregion
        #region private methods

        private void QuarantineListDataGrid_OnPreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs eventArgs)
        {
            // Walks up from the clicked element; if any ancestor is a Button, the helper is
            // skipped and the button's command handles the click alone.
            var isButton = VisualTreeSearcher.FindParent<Button>(eventArgs.OriginalSource as DependencyObject) != null;
            if (!isButton) //Button events handled through commands
                DataGridWithRowDetailsHelper.HandleMouseClick(quarantineListDataGrid, eventArgs);
        }

        void QuarantineListDataGrid_OnPreviewKeyDown(object sender, KeyEventArgs eventArgs)
        {
            DataGridWithRowDetailsHelper.HandleKeyDown(quarantineListDataGrid, eventArgs);
        }

        void QuarantineListDataGrid_TargetUpdated(object sender, DataTransferEventArgs e)
        {
            //Recalculate Datagrid widths after visibility of columns change
            var column = quarantineListDataGrid.Columns[2];
            if (column != null)
            {
                // Setting the width to zero, forcing a layout pass, and then restoring one star
                // makes the grid re-measure the column against the currently visible columns.
                // Reassigning the same star width alone would not change anything.
                column.Width = 0;
                quarantineListDataGrid.UpdateLayout();
                column.Width = new DataGridLength(1, DataGridLengthUnitType.Star);
            }
        }

        #endregion
    }
}

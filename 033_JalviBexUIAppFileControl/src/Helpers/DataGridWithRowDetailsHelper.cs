/*
 * Gives a DataGrid accordion-style row details: a plain left click, Return or Space on a cell
 * toggles that row's details and collapses the details of every other generated row. Both handlers
 * pass the event's original source to one routine that walks up to the enclosing cell and row.
 * Sources outside a cell do nothing. Example: with row 2 open, activating row 5 closes row 2 and
 * opens row 5; activating row 5 again closes it and leaves none open.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace JalviBex.UI.AppFileControl.Helpers
{
    internal class DataGridWithRowDetailsHelper
    {
        public static void HandleMouseClick(DataGrid dataGrid, MouseButtonEventArgs eventArgs)
        {
            if (eventArgs.ChangedButton == MouseButton.Left && Keyboard.Modifiers == ModifierKeys.None)
            {
                ExpandOrCollapseRowDetails(dataGrid, eventArgs.OriginalSource);
            }
        }

        public static void HandleKeyDown(DataGrid dataGrid, KeyEventArgs eventArgs)
        {
            if (eventArgs.Key == Key.Return || eventArgs.Key == Key.Space)
            {
                ExpandOrCollapseRowDetails(dataGrid, eventArgs.OriginalSource);
                // Marking the key handled stops further routing, so the grid does not also act on
                // Return or Space.
                eventArgs.Handled = true;
            }
        }

        private static void ExpandOrCollapseRowDetails(DataGrid dataGrid, object originalSource)
        {
            var cell = VisualTreeSearcher.FindParent<DataGridCell>((DependencyObject)originalSource);
            if (cell == null)
            {
                return;
            }

            var row = DataGridRow.GetRowContainingElement(cell);
            if (row == null)
            {
                return;
            }

            CollapseAllOtherRowDetails(dataGrid, row);
            InvertRowDetailsVisibility(row);
        }

        private static void CollapseAllOtherRowDetails(DataGrid dataGrid, DataGridRow row)
        {
            for (var rowIndex = 0; rowIndex < dataGrid.Items.Count; rowIndex++)
            {
                var dataGridRow = (DataGridRow)dataGrid.ItemContainerGenerator.ContainerFromIndex(rowIndex) ;
                if (dataGridRow != null && dataGridRow != row)
                {
                    dataGridRow.DetailsVisibility = Visibility.Collapsed;
                }
            }
        }

        private static void InvertRowDetailsVisibility(DataGridRow row)
        {
            row.DetailsVisibility = row.DetailsVisibility == Visibility.Visible ? Visibility.Collapsed : Visibility.Visible;
        }
    }
}
